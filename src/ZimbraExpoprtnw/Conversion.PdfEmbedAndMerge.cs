/*
 * Rewrites mail PDFs with iTextSharp so that they carry embedded attachments, and joins a folder
 * of PDFs into one file. The two embedding methods share the static tmp folder and a scratch copy
 * named attachment.pdf; tmp (declared in Conversion.Vcf.cs) must end with a path separator and the
 * folder must exist before either runs. Each copies the target PDF to the
 * scratch file, reads pages from that copy and builds a new document in memory, then overwrites
 * the target. A failure while a PDF is built is shown in an error box.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Aspose.Email;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;


namespace ZimbraExpoprtnw
{
    partial class Conversion
    {
        public static void attachment(string path,string attachmentPath)
        {
            // The Aspose license is loaded from the working directory on every call, before any
            // PDF work.
            License license = new License();
            license.SetLicense("Aspose.Email.lic");
            PdfReader pdfReader = null;
            try
            {
                if (File.Exists(tmp + "attachment.pdf"))
                    File.Delete(tmp + "attachment.pdf");
                // The PDF is read from the scratch copy rather than from path + ".pdf", which is
                // overwritten with the new bytes once the document is built.
                File.Copy(path + ".pdf", tmp + "attachment.pdf");
                pdfReader = new PdfReader(tmp + "attachment.pdf");
                Document document = new Document();
                MemoryStream memoryStream = new MemoryStream();
                PdfWriter pdfWriter = PdfWriter.GetInstance(document, memoryStream);
                document.Open();
                document.AddDocListener(pdfWriter);

                for (int i = 1; i <= pdfReader.NumberOfPages; i++)
                {
                    document.SetPageSize(pdfReader.GetPageSizeWithRotation(i));
                    document.NewPage();
                    PdfContentByte cb = pdfWriter.DirectContent;
                    PdfImportedPage page = pdfWriter.GetImportedPage(pdfReader, i);
                    int rotation = pdfReader.GetPageRotation(i);
                    // Each page takes the size the source page shows with its rotation, and is drawn
                    // turned by that rotation (clockwise, shifted back onto the page). Unrotated pages
                    // are copied unchanged with the identity matrix.
                    if (rotation == 90)
                        cb.AddTemplate(page, 0, -1.0F, 1.0F, 0, 0, pdfReader.GetPageSizeWithRotation(i).Height);
                    else if (rotation == 180)
                        cb.AddTemplate(page, -1.0F, 0, 0, -1.0F, pdfReader.GetPageSizeWithRotation(i).Width, pdfReader.GetPageSizeWithRotation(i).Height);
                    else if (rotation == 270)
                        cb.AddTemplate(page, 0, 1.0F, -1.0F, 0, pdfReader.GetPageSizeWithRotation(i).Width, 0);
                    else
                        cb.AddTemplate(page, 1.0F, 0, 0, 1.0F, 0, 0);
                }
                // The path given in attachmentPath is used as both the file to read and the name shown
                // in the PDF.
                PdfFileSpecification fileSpec = PdfFileSpecification.FileEmbedded(pdfWriter, attachmentPath, attachmentPath, null);
                pdfWriter.AddFileAttachment(fileSpec);
                document.Close();
                pdfReader.Close();
                File.WriteAllBytes(path + ".pdf", memoryStream.ToArray());
                memoryStream.Close();
                // The source file is deleted only after the rewritten PDF has been saved, so an
                // earlier exception leaves both files in place.
                File.Delete(attachmentPath);
               
            }
            catch (Exception ex)
            {
                pdfReader?.Close();
                MessageBox.Show(Path.GetFileName(path) + ".pdf could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Concatenates every page of every PDF in pdfFolder and its sub-folders, in the order
        /// Directory.GetFiles returns them, into global_var.output + global_var.output_name + "\\" +
        /// f_name + ".pdf". If the folders hold no PDFs, the method returns without creating that file.
        /// </summary>
        public static void mrg_pdf(string pdfFolder,string f_name)
        {
            License license = new License();
            license.SetLicense("Aspose.Email.lic");
            string[] files = Directory.GetFiles(pdfFolder, "*.pdf", SearchOption.AllDirectories);
            if (files.Count() == 0)
                return;

            Document document = new Document();
            // The writer never closes the stream it is given, so the merge file is closed below.
            FileStream merged = new FileStream(global_var.output + global_var.output_name +"\\"+ f_name + ".pdf", FileMode.Create);
            PdfCopy copy = new PdfCopy(document, merged);

            if (copy != null)
            {
                try
                {
                    document.Open();
                    foreach (string file in files)
                    {
                        PdfReader reader = new PdfReader(file);
                        // Named link targets are resolved on each source so that its links still
                        // work after its pages are copied.
                        reader.ConsolidateNamedDestinations();
                        for (int i = 1; i <= reader.NumberOfPages; i++)
                        {
                            PdfImportedPage page = copy.GetImportedPage(reader, i);
                            copy.AddPage(page);
                        }
                        reader.Close();
                    }
                    copy.Close();
                    document.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(f_name + ".pdf could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            merged.Close();
        }

        /// <summary>
        /// Works like attachment, but embeds every file directly inside attachmentFolder (not subfolders)
        /// and deletes none of them.
        /// </summary>
        public static void mrg_attch(string path, string attachmentFolder)
        {
            License license = new License();
            license.SetLicense("Aspose.Email.lic");
            PdfReader pdfReader = null;
            try
            {
                if (File.Exists(tmp + "attachment.pdf"))
                    File.Delete(tmp + "attachment.pdf");
                File.Copy(path + ".pdf", tmp + "attachment.pdf");
                pdfReader = new PdfReader(tmp + "attachment.pdf");
                Document document = new Document();
                MemoryStream memoryStream = new MemoryStream();
                PdfWriter pdfWriter = PdfWriter.GetInstance(document, memoryStream);
                document.Open();
                document.AddDocListener(pdfWriter);

                string []attachmentFiles=Directory.GetFiles(attachmentFolder);
                foreach (string attachmentFile in attachmentFiles)
                {
                    // The full path of each file becomes its embedded name as well.
                    PdfFileSpecification fileSpec = PdfFileSpecification.FileEmbedded(pdfWriter, attachmentFile, attachmentFile, null);
                    pdfWriter.AddFileAttachment(fileSpec);
                }

                for (int i = 1; i <= pdfReader.NumberOfPages; i++)
                {
                    document.SetPageSize(pdfReader.GetPageSizeWithRotation(i));
                    document.NewPage();
                    PdfContentByte cb = pdfWriter.DirectContent;
                    PdfImportedPage page = pdfWriter.GetImportedPage(pdfReader, i);
                    int rotation = pdfReader.GetPageRotation(i);
                    if (rotation == 90)
                        cb.AddTemplate(page, 0, -1.0F, 1.0F, 0, 0, pdfReader.GetPageSizeWithRotation(i).Height);
                    else if (rotation == 180)
                        cb.AddTemplate(page, -1.0F, 0, 0, -1.0F, pdfReader.GetPageSizeWithRotation(i).Width, pdfReader.GetPageSizeWithRotation(i).Height);
                    else if (rotation == 270)
                        cb.AddTemplate(page, 0, 1.0F, -1.0F, 0, pdfReader.GetPageSizeWithRotation(i).Width, 0);
                    else
                        cb.AddTemplate(page, 1.0F, 0, 0, 1.0F, 0, 0);

                }
                document.Close();
                pdfReader.Close();
                // path + ".pdf" is replaced only when everything above has succeeded.
                File.WriteAllBytes(path + ".pdf", memoryStream.ToArray());
                memoryStream.Close();
            }
            catch (Exception ex)
            {
                pdfReader?.Close();
                MessageBox.Show(Path.GetFileName(path) + ".pdf could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

    }
}
