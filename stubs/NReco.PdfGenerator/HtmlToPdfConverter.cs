/*
 * Stand-in for NReco.PdfGenerator's HTML to PDF converter: it renders the HTML with iTextSharp's
 * simple HTML parser (HtmlWorker) onto A4 pages and returns the PDF's bytes.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace NReco.PdfGenerator
{
    public class HtmlToPdfConverter
    {
        public byte[] GeneratePdf(string htmlContent)
        {
            using (MemoryStream pdf = new MemoryStream())
            {
                Document document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, pdf);
                document.Open();
                new HtmlWorker(document).Parse(new StringReader(htmlContent));
                document.Close();
                return pdf.ToArray();
            }
        }
    }
}
