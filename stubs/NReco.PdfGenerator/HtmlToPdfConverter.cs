/*
 * Stand-in for NReco.PdfGenerator's HTML to PDF converter. The PDF issue makes it render through
 * iTextSharp; until then it throws.
 */
using System;

namespace NReco.PdfGenerator
{
    public class HtmlToPdfConverter
    {
        public byte[] GeneratePdf(string htmlContent)
        {
            throw new NotSupportedException("HtmlToPdfConverter.GeneratePdf: the PDF stand-in is not written yet");
        }
    }
}
