/*
 * Tests the PDF export end to end. Most tests build a tar.gz archive from data folders with
 * Run.Archive, call Program.Main through Run.Main with the format, output root, archive and option
 * arguments, and then check the files that were written. Content joins every decoded stream of a
 * PDF into one string, so drawn text can be searched as parenthesised PDF literal strings.
 * Embedded reads the catalog's EmbeddedFiles names into name/text pairs. The rotation test calls
 * Conversion.mrg_attch and Conversion.attachment directly on a stamped four-page PDF, and uses
 * Shown to compare where page corners appear on screen.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MsgReader.Outlook;
using Xunit;

namespace ZimbraExpoprtnw.Tests
{
    public class PdfTests
    {
        [Fact]
        public void EmbedAttWritesAPdfAMailWithTheAttachmentInside()
        {
            string folder = Run.Folder("pdfembed");
            string archive = Run.Archive(folder, "pdfembed", new[] { "Inbox" });
            // The embedding scratch folder is left by earlier runs; the conversion must make it.
            if (Directory.Exists(Conversion.tmp))
            {
                Directory.Delete(Conversion.tmp, true);
            }

            // Exit code 0 is the only return checked. email_att=EMBED_ATT replaces the
            // SAVE_ATT_FOLDER value that Run.Main resets global_var.email_att to before each call.
            Assert.Equal(0, Run.Main("PDF", folder + "/out", archive, "email_att=EMBED_ATT"));

            // No email_format argument is passed, so Run.Main's reset leaves ORIGINAL, and the
            // next assertion expects files named after the archive with a running index.
            string inbox = folder + "/out/PDF/pdfembed/Inbox/";
            Assert.Equal(new List<string> { "pdfembed0.pdf", "pdfembed1.pdf", "pdfembed2.pdf" }, Run.Files(inbox));
            // The file names don't say which PDF holds the report mail, so it is found by its
            // subject text; Single fails if no file or more than one file matches.
            string report = Run.Files(inbox).Select(f => inbox + f).Single(f => Content(f).Contains("( Quarterly report)"));
            // Each header label and its value are separate literal strings, and each value starts
            // with a space.
            Assert.All(new[] { "(From:)", "( Alice Smith <alice@example.com>)", "(Sent:)", "(To:)", "( Bob <bob@example.com>)", "(Subject:)", "(Please find the report attached.)" },
                line => Assert.Contains(line, Content(report)));
            // Exactly one file must be embedded. Its key is the file spec's name, and its text
            // must match exactly, trailing newline included.
            KeyValuePair<string, string> attachment = Assert.Single(Embedded(report));
            Assert.EndsWith("report.txt", attachment.Key);
            Assert.Equal("Revenue grew by 7 percent.\n", attachment.Value);
            // The other mails have no attachment, so embedding must not add any file to their
            // PDFs.
            Assert.All(Run.Files(inbox).Select(f => inbox + f).Where(f => f != report), f => Assert.Empty(Embedded(f)));
        }

        [Fact]
        public void SaveAttFolderWritesEveryItemAndTheAttachment()
        {
            string folder = Run.Folder("pdfsave");
            // A plain task, its dates near the start of the metadata.
            string task = "{\"subject\": \"Book the venue\", \"metadata\": \"BEGIN:VTODO\\nDTSTART;VALUE=DATE:20240502\\nDUE;VALUE=DATE:20240509\\nSUMMARY:Book the venue\\nEND:VTODO\"}";
            // The extra task is added next to the Tasks data folder's own items, which gives three
            // tasks in all.
            string archive = Run.Archive(folder, "pdfsave", new[] { "Inbox", "Briefcase", "Tasks" }, new Dictionary<string, string> { { "Tasks/3.meta", task } });
            List<string> boxes = new List<string>();

            // email_format=SUBJECT names the Inbox PDFs after their subjects, and a repeated
            // subject gets a (1) suffix. The expected list shows that Briefcase and Tasks items
            // are still named after the archive with an index.
            Assert.Equal(0, Run.Main(boxes, "PDF", folder + "/out", archive, "email_format=SUBJECT"));

            // The list is sorted ordinally, so "Lunch plans(1).pdf" comes before "Lunch plans.pdf"
            // because '(' sorts below '.'. Tasks are written as .msg files, and the attachment is
            // saved under PDF/Attachments, outside the per-archive folder.
            Assert.Equal(new List<string>
            {
                "PDF/Attachments/report.txt", "PDF/pdfsave/Briefcase/pdfsave(0).pdf", "PDF/pdfsave/Briefcase/pdfsave(1).pdf",
                "PDF/pdfsave/Inbox/Lunch plans(1).pdf", "PDF/pdfsave/Inbox/Lunch plans.pdf", "PDF/pdfsave/Inbox/Quarterly report.pdf",
                "PDF/pdfsave/Tasks/pdfsave(0).msg", "PDF/pdfsave/Tasks/pdfsave(1).msg", "PDF/pdfsave/Tasks/pdfsave(2).msg",
            }, Run.Files(folder + "/out"));
            // Task dates are read back through MsgReader. The "start due" strings are sorted so
            // the check does not depend on which index each task got; the last pair comes from the
            // extra task's DTSTART and DUE lines.
            Assert.Equal(new[] { "2024-03-05 2024-03-10", "2024-04-01 2024-04-15", "2024-05-02 2024-05-09" }, Run.Files(folder + "/out/PDF/pdfsave/Tasks").Select(f =>
            {
                using (Storage.Message msg = new Storage.Message(folder + "/out/PDF/pdfsave/Tasks/" + f))
                {
                    Assert.Equal(MessageType.Task, msg.Type);
                    // StartDate and DueDate are nullable, so a missing date gives an empty part
                    // instead of throwing.
                    return msg.Task.StartDate?.ToString("yyyy-MM-dd") + " " + msg.Task.DueDate?.ToString("yyyy-MM-dd");
                }
            }).OrderBy(d => d));
            Assert.Equal("Revenue grew by 7 percent.\n", File.ReadAllText(folder + "/out/PDF/Attachments/report.txt"));
            Assert.Contains("(Please find the report attached.)", Content(folder + "/out/PDF/pdfsave/Inbox/Quarterly report.pdf"));
            // Exactly one message box appears here; the locked-file test shows a failed attachment
            // producing an error box instead.
            Assert.Single(boxes);
        }

        [Fact]
        public void AnAttachmentThatCannotBeSavedShowsAnErrorAndNoSuccess()
        {
            string folder = Run.Folder("pdf_locked");
            string archive = Run.Archive(folder, "pdf_locked", new[] { "Inbox" });
            List<string> boxes = new List<string>();
            Directory.CreateDirectory(folder + "/out/PDF/Attachments");

            // The attachment saved by an earlier export is still open in a viewer.
            using (new FileStream(folder + "/out/PDF/Attachments/report.txt", FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                // Main runs while the stream is still open. The stream was opened for writing with
                // only FileShare.Read, so the conversion's own write to that path fails, yet the
                // exit code stays 0.
                Assert.Equal(0, Run.Main(boxes, "PDF", folder + "/out", archive, "email_format=SUBJECT"));
            }

            // All three Inbox mails are still written even though the attachment could not be
            // saved.
            Assert.Equal(3, Run.Files(folder + "/out/PDF/pdf_locked/Inbox").Count);
            // The only box is the error, which names the mail file.
            Assert.StartsWith("ZIMBRA Export: 1.eml could not be fully converted: ", Assert.Single(boxes));
        }

        [Fact]
        public void EmbeddingKeepsRotatedPagesUpright()
        {
            string folder = Run.Folder("pdf_rotate");
            // The scratch folder is made here because this test calls the Conversion methods
            // directly rather than through Program.Main.
            Directory.CreateDirectory(Conversion.tmp);
            Directory.CreateDirectory(folder + "/files");
            File.WriteAllText(folder + "/files/notes.txt", "Agenda attached.");
            // A portrait page 300 wide and 500 high, shown turned by 0, 90, 180 and 270 degrees.
            MemoryStream source = new MemoryStream();
            Document document = new Document(new Rectangle(300, 500));
            PdfWriter.GetInstance(document, source);
            document.Open();
            for (int i = 0; i < 4; i++)
            {
                document.NewPage();
                document.Add(new Paragraph("Page " + (i + 1)));
            }
            document.Close();
            // The pages are first written unrotated and then re-stamped with a /Rotate entry, so
            // each page box stays 300 by 500 and only the display turns.
            PdfReader stamped = new PdfReader(source.ToArray());
            for (int i = 1; i <= 4; i++)
            {
                stamped.GetPageN(i).Put(PdfName.Rotate, new PdfNumber((i - 1) * 90));
            }
            using (FileStream rotated = File.Create(folder + "/mail.pdf"))
            {
                new PdfStamper(stamped, rotated).Close();
            }
            // merged.pdf starts as a copy, so both conversion calls get the same rotated input.
            // reader is opened before either call and serves as the source the results are
            // compared with.
            File.Copy(folder + "/mail.pdf", folder + "/merged.pdf");
            PdfReader reader = new PdfReader(folder + "/mail.pdf");

            // Both calls take the path without its .pdf extension; mrg_attch takes the folder of
            // files and attachment takes a single file.
            Conversion.mrg_attch(folder + "/merged", folder + "/files");
            Conversion.attachment(folder + "/mail", folder + "/files/notes.txt");

            foreach (string pdf in new[] { folder + "/mail.pdf", folder + "/merged.pdf" })
            {
                PdfReader result = new PdfReader(pdf);
                for (int i = 1; i <= 4; i++)
                {
                    // Each page shows as its source does: the same size, and the source's corners
                    // drawn (through every cm before the page's Do) where the source shows them.
                    Assert.Equal(new[] { reader.GetPageSizeWithRotation(i).Width, reader.GetPageSizeWithRotation(i).Height }, new[] { result.GetPageSizeWithRotation(i).Width, result.GetPageSizeWithRotation(i).Height });
                    // The content before the first " Do" sets up the drawing of the source page.
                    // Each "a b c d e f cm" there is parsed with the invariant culture, and the
                    // list is reversed because the last cm applies to a point first.
                    List<float[]> cms = Regex.Matches(Encoding.ASCII.GetString(result.GetPageContent(i)).Split(new[] { " Do" }, 0)[0], @"((?:\S+ ){6})cm")
                        .Cast<Match>().Select(m => m.Groups[1].Value.Trim().Split(' ').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray()).Reverse().ToList();
                    // Three corners, the origin and the ends of both axes, are enough to fix an
                    // affine map.
                    foreach (float[] corner in new[] { new[] { 0f, 0f }, new[] { 300f, 0f }, new[] { 0f, 500f } })
                    {
                        // Each matrix is applied as PDF does, x' = a·x + c·y + e and y' = b·x +
                        // d·y + f. For example, "0 1 -1 0 500 0 cm" takes (300, 0) to (500, 300).
                        float[] drawn = cms.Aggregate(corner, (q, m) => new[] { m[0] * q[0] + m[2] * q[1] + m[4], m[1] * q[0] + m[3] * q[1] + m[5] });
                        // The result page's own rotation is then applied, so the check passes
                        // whether the conversion turns the content or sets /Rotate, as long as the
                        // screen positions match.
                        Assert.Equal(Shown(corner, reader, i), Shown(drawn, result, i));
                    }
                }
                // Each output holds exactly one embedded file, the one text file in the files
                // folder.
                Assert.EndsWith("notes.txt", Assert.Single(Embedded(pdf)).Key);
            }
        }

        /// <summary>
        /// Where a point of a page shows on screen: the page's rotation turns it clockwise.
        /// </summary>
        private static float[] Shown(float[] p, PdfReader pdf, int page)
        {
            Rectangle box = pdf.GetPageSize(page);
            switch (pdf.GetPageRotation(page))
            {
                // For 90 degrees, x' = y and y' = width − x. In a 300-wide box, (300, 0) shows at
                // (0, 0) and (0, 500) shows at (500, 300).
                case 90: return new[] { p[1], box.Width - p[0] };
                case 180: return new[] { box.Width - p[0], box.Height - p[1] };
                // For 270 degrees, x' = height − y and y' = x, so in a 500-high box (0, 0) shows
                // at (500, 0).
                case 270: return new[] { box.Height - p[1], p[0] };
                // 0, and any value other than 90, 180 and 270, leaves the point unchanged.
                default: return p;
            }
        }

        [Fact]
        public void NoOptionMergesTheMailsOfEveryFolderIntoOnePdfWithTheAttachmentInside()
        {
            string folder = Run.Folder("pdfmerge");
            string archive = Run.Archive(folder, "pdfmerge", new[] { "Inbox", "Sent" });
            List<string> boxes = new List<string>();

            // NO_OPTION writes one PDF at the output root, named after the archive. The attachment
            // is both embedded and saved under Attachments.
            Assert.Equal(0, Run.Main(boxes, "PDF", folder + "/out", archive, "email_optn=NO_OPTION", "email_att=EMBED_ATT"));

            Assert.Equal(new List<string> { "Attachments/report.txt", "pdfmerge.pdf" }, Run.Files(folder + "/out"));
            // There are four pages, for the four mails whose bodies are checked next.
            Assert.Equal(4, new PdfReader(folder + "/out/pdfmerge.pdf").NumberOfPages);
            string content = Content(folder + "/out/pdfmerge.pdf");
            Assert.All(new[] { "(Please find the report attached.)", "(Shall we meet at noon?)", "(Friday works better for me.)", "(Thanks, received.)" }, body => Assert.Contains(body, content));
            KeyValuePair<string, string> attachment = Assert.Single(Embedded(folder + "/out/pdfmerge.pdf"));
            Assert.EndsWith("report.txt", attachment.Key);
            Assert.Equal("Revenue grew by 7 percent.\n", attachment.Value);
            Assert.Single(boxes);
        }

        [Fact]
        public void EmbedAttUnderASenderSchemeTakesASenderWithNoDisplayName()
        {
            string folder = Run.Folder("pdfbare");
            // The data mail's sender header is replaced by a bare address with no display name.
            string mail = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", "Inbox", "1.eml")).Replace("Alice Smith <alice@example.com>", "ann@corp.test");
            // No data folders are given, so the edited mail is the only item in the archive.
            string archive = Run.Archive(folder, "pdfbare", new string[0], new Dictionary<string, string> { { "Inbox/1.eml", mail } });
            List<string> boxes = new List<string>();

            Assert.Equal(0, Run.Main(boxes, "PDF", folder + "/out", archive, "email_format=F_S_Dy", "email_att=EMBED_ATT"));

            string pdf = folder + "/out/PDF/pdfbare/Inbox/" + Assert.Single(Run.Files(folder + "/out/PDF/pdfbare/Inbox"));
            // The file name must start with the bare address followed directly by the subject.
            Assert.StartsWith("ann@corp.testQuarterly report", Path.GetFileName(pdf));
            Assert.EndsWith("report.txt", Assert.Single(Embedded(pdf)).Key);
            Assert.Single(boxes);
        }

        [Fact]
        public void EmbedAttPutsTheBriefcaseFileInsideItsPdf()
        {
            string folder = Run.Folder("pdf_briefcase");
            string archive = Run.Archive(folder, "pdf_briefcase", new string[0], new Dictionary<string, string>
            {
                ["Briefcase/1.meta"] = "{\"subject\": \"minutes.txt\", \"date\": \"1709633700000\", \"sender\": \"alice@example.com\", \"metadata\": \"x\", \"Path\": \"/Briefcase/minutes.txt\"}",
                ["Briefcase/minutes.txt"] = "Minutes of the March meeting.\n",
            });

            // The .meta entry describes the file through its Path, and the file's text sits beside
            // it under Briefcase.
            Assert.Equal(0, Run.Main("PDF", folder + "/out", archive, "email_format=SUBJECT", "email_att=EMBED_ATT"));

            // The Briefcase PDF is named after the archive with index 0 and holds the file's text
            // as its only embedded file.
            KeyValuePair<string, string> file = Assert.Single(Embedded(folder + "/out/PDF/pdf_briefcase/Briefcase/pdf_briefcase(0).pdf"));
            Assert.EndsWith("minutes.txt", file.Key);
            Assert.Equal("Minutes of the March meeting.\n", file.Value);
        }

        /// <summary>
        /// Every stream of the PDF, decoded: the pages' text drawing operators among them.
        /// </summary>
        private static string Content(string pdf)
        {
            PdfReader reader = new PdfReader(pdf);
            StringBuilder content = new StringBuilder();
            // The loop walks every object number in the cross-reference table, starting at 1
            // because object 0 is the head of the free list; only stream objects are decoded.
            for (int i = 1; i < reader.XrefSize; i++)
            {
                if (reader.GetPdfObject(i) is PrStream stream)
                {
                    // GetStreamBytes applies the stream's filters, so compressed page contents
                    // come out as operators, and ASCII literal strings survive the UTF-8 decoding
                    // intact.
                    content.Append(Encoding.UTF8.GetString(PdfReader.GetStreamBytes(stream)));
                }
            }
            return content.ToString();
        }

        /// <summary>
        /// The PDF's embedded files: name and text.
        /// </summary>
        private static Dictionary<string, string> Embedded(string pdf)
        {
            // The null-conditional chain gives null when the catalog has no Names or EmbeddedFiles
            // entry, and the loop then returns an empty map. Only the top node's Names array is
            // read.
            PdfArray names = new PdfReader(pdf).Catalog.GetAsDict(PdfName.Names)?.GetAsDict(PdfName.Embeddedfiles)?.GetAsArray(PdfName.Names);
            Dictionary<string, string> files = new Dictionary<string, string>();
            // The array alternates name and file spec, so the odd indexes hold the specs.
            for (int i = 1; names != null && i < names.Size; i += 2)
            {
                PdfDictionary spec = names.GetAsDict(i);
                PrStream file = (PrStream)PdfReader.GetPdfObject(spec.GetAsDict(PdfName.EF).Get(PdfName.F));
                // The key is the spec's F string; if two specs share a name, the later one wins.
                files[spec.GetAsString(PdfName.F).ToUnicodeString()] = Encoding.UTF8.GetString(PdfReader.GetStreamBytes(file));
            }
            return files;
        }
    }
}
