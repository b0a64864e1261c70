/*
 * Converts the mailbox folders that were unpacked into the temp directory into PDF files, and Task
 * entries into .msg task files. For each selected entry k, global_var.chk_folder[k,k] holds the
 * archive path and [k,k+1] the folder name. Each .eml is loaded with Aspose.Email, saved as HTML
 * with its header block, read back and rendered to PDF bytes by NReco. The PDF is then written
 * under a name chosen by global_var.email_format, and its attachments are handled as
 * global_var.email_att says. global_var carries the shared state: stop and pause are polled
 * between files, the lic value caps mail_count, and per-folder counters are reset for each entry.
 * When the loop ends, empty folder directories are removed, and under NO_OPTION the whole PDF tree
 * is deleted after mrg_pdf is called.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using SharpCompress.Archives;
using SharpCompress.Common;


using System.Text.RegularExpressions;
using System.Runtime.InteropServices;


using Aspose.Email.Mail;
using Aspose.Email.Exchange;
using Aspose.Email.Outlook;
using System.Globalization;
using NReco.PdfGenerator;
using iTextSharp.text.pdf;
using Newtonsoft.Json;


namespace ZimbraExpoprtnw
{
    partial class Conversion
    {
        /// <summary>
        /// Runs the whole export in one call. It reads every setting from global_var and reports
        /// results only through message boxes, the files it writes and global_var.frmclose.
        /// </summary>
        public static void pdf_convert()
        {
            // The license is loaded from a file name relative to the working directory. This
            // happens before the stop check, so it runs on every call.
            Aspose.Email.License lic_asp = new Aspose.Email.License();
            lic_asp.SetLicense("Aspose.Email.lic");            
            // stop is checked once here before any directory is created. If it is already set,
            // nothing is written, no message appears and frmclose is left unchanged.
            if (!global_var.stop)
            {
                // GetTempPath returns a path that ends in a separator, which is why tempDir is
                // later joined to folder names with no separator in between.
                string tempDir = System.IO.Path.GetTempPath();
                System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + "\\TGZ_PDF_Attachments");
                // One temp folder is shared by every archive, folder and mail for EMBED_ATT
                // attachments. An attachment is saved here under its own file name before its path
                // is passed to attachment().
                string attch_path = System.IO.Path.GetTempPath() + "\\TGZ_PDF_Attachments\\";
                System.IO.Directory.CreateDirectory(tmp);
                // title_name is built per .eml from the filtered subject and cleared after each
                // one. The .meta branches never build it, so it is empty whenever they use it.
                StringBuilder title_name = new StringBuilder();
                // failed is set only when saving an attachment to the PDF attachments folder
                // throws. It suppresses the final success message, and the loop still goes on.
                bool failed = false;
                // global_var.pos is the number of selected entries, read along the diagonal. For
                // example, k = 2 reads chk_folder[2,2] for the archive and chk_folder[2,3] for the
                // folder.
                for (int k = 0; k < global_var.pos; k++)
                {
                    if (global_var.stop)
                    {
                        break;
                    }
                    global_var.tgz_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[k, k]);
                    string output_path = "";
                    global_var.chk_folder_name = global_var.chk_folder[k, k];
                    global_var.tgz_folder_name = global_var.chk_folder[k, k + 1];
                    // A folder whose name contains Calendar or Contacts gets no output directory.
                    // Every other folder gets its own directory under PDF\\<archive>.
                    if (!global_var.chk_folder[k, k + 1].Trim().Contains("Calendar") && !global_var.chk_folder[k, k + 1].Trim().Contains("Contacts"))
                    {
                        System.IO.Directory.CreateDirectory(global_var.output + global_var.output_name + "\\PDF\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1]);
                    }
                    output_path = global_var.output + global_var.output_name + "\\PDF\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\";
                    // Both attachment folders are shared by every archive and folder.
                    // pdfAttachmentsPath serves SAVE_ATT_FOLDER, and att_path serves NO_OPTION.
                    string pdfAttachmentsPath = global_var.output + global_var.output_name + "\\PDF\\Attachments\\";
                    string att_path = global_var.output + global_var.output_name + "\\Attachments\\";
                    System.IO.Directory.CreateDirectory(pdfAttachmentsPath);
                    System.IO.Directory.CreateDirectory(att_path);
                    // Both counters are reset for each entry, so the 20-mail cap further down
                    // applies to each folder separately rather than to the whole run.
                    global_var.total_count = 0;
                    global_var.mail_count = 0;
                    // An exact Calendar or Contacts match produces no files. Only the final else
                    // branch reads the folder's unpacked files.
                    if (global_var.chk_folder[k, k + 1] == "Calendar")
                    {
                    }
                    else if (global_var.chk_folder[k, k + 1] == "Contacts")
                    {
                    }
                    else
                    {
                        // The source directory mirrors the output layout: the temp export root,
                        // then the archive name, then the folder name.
                        DirectoryInfo d = new DirectoryInfo(tempDir + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\");
                        // count numbers every processed .eml and .meta file in this folder. It
                        // makes the HTML staging names unique and appears in several output names.
                        int count = 0;
                        // The HTML staging directory mirrors the source directory, so each
                        // folder's intermediate .html files stay apart from the others.
                        Directory.CreateDirectory(System.IO.Path.Combine(tempDir + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1]));
                        // Union compares FileInfo objects by reference, so in effect it
                        // concatenates the lists: all .eml files first, then .meta, then .ics.
                        // Files ending in .ics match neither extension test below and are skipped.
                        FileInfo[] Files = d.GetFiles("*.eml").Union(d.GetFiles("*.meta")).Union(d.GetFiles("*.ics")).ToArray();
                        // total_count repeats the same listing, so it includes .meta and .ics
                        // files as well as .eml.
                        global_var.total_count = d.GetFiles("*.eml").Union(d.GetFiles("*.meta")).Union(d.GetFiles("*.ics")).ToArray().Length;
                        // fileName keeps the name of the file being processed so that the error
                        // messages further down can name it.
                        string fileName = "";
                        foreach (FileInfo file in Files)
                        {
                            if (file.Extension == ".eml")
                            {
                                if (global_var.stop)
                                {
                                    break;
                                }
                                // When lic equals either of these two values, the loop stops once
                                // 20 mails have been converted in this folder. Since .eml files
                                // come first, the break also skips every .meta file in the folder.
                                if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                {
                                    if (global_var.mail_count >= 20)
                                    {
                                        break;
                                    }
                                }
                                if (!global_var.stop)
                                {
                                    // This loop spins while paused and calls DoEvents so the
                                    // form's messages are still handled, letting a click that
                                    // clears pause take effect. A stop set during the pause is
                                    // only seen at the next file.
                                    while (global_var.pause)
                                    {
                                        Application.DoEvents();
                                    }
                                    fileName = file.Name;
                                    // The path is rebuilt from its parts rather than taken from
                                    // file.FullName. It names the same file, because the directory
                                    // was built from the same parts.
                                    MailMessage eml_msg = MailMessage.Load(tempDir + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\" + fileName);
                                    // From and Date are read once here and shared by every naming
                                    // format below.
                                    var from = eml_msg.From;
                                    var dt = eml_msg.Date;
                                    // A placeholder address replaces a missing sender, so the
                                    // sender-based names below always have text to split.
                                    if (from == null)
                                    {
                                        from = "email@email.com";
                                    }
                                    string mail_subject = eml_msg.Subject;
                                    // Only ASCII letters, digits, '.', '_', space and '-' are
                                    // kept, so the subject can be used in a file name. For
                                    // example, "Re: Q3 report/final!" becomes "Re Q3 reportfinal".
                                    for (int i = 0; i < mail_subject.Length; i++)
                                    {
                                        if ((mail_subject[i] >= '0' && mail_subject[i] <= '9') || (mail_subject[i] >= 'A' && mail_subject[i] <= 'Z') || (mail_subject[i] >= 'a' && mail_subject[i] <= 'z') || mail_subject[i] == '.' || mail_subject[i] == '_' || mail_subject[i] == ' ' || mail_subject[i] == '-')
                                        {
                                            title_name.Append(mail_subject[i]);
                                        }
                                    }

                                    // WriteHeader puts the header block into the HTML, so it also
                                    // appears in the PDF. WriteCompleteEmailAddress shows full
                                    // addresses instead of display names alone.
                                    HtmlSaveOptions htmlsave = new HtmlSaveOptions()
                                    {
                                        HtmlFormatOptions = HtmlFormatOptions.WriteHeader | HtmlFormatOptions.WriteCompleteEmailAddress
                                    };
                                    // The staging name is the filtered subject plus "(count)".
                                    // Subject "Hello" with count 4 gives "Hello(4).html", so
                                    // repeated or empty subjects still get separate files.
                                    eml_msg.Save(tempDir + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\" + title_name.ToString() + "(" + count + ")" + ".html", htmlsave);
                                    // The saved HTML is read back as a string because GeneratePdf
                                    // takes HTML text. The staging file stays in the temp
                                    // directory.
                                    var html_doc_detail = System.IO.File.ReadAllText(tempDir + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\" + title_name.ToString() + "(" + count + ")" + ".html");
                                    var htmlToPdfConverter = new NReco.PdfGenerator.HtmlToPdfConverter();
                                    // pdfBytes is rendered once per mail and then written under
                                    // whichever name the selected format produces.
                                    var pdfBytes = htmlToPdfConverter.GeneratePdf(html_doc_detail);
                                    // ALL_OPTION writes one PDF per mail, named by email_format.
                                    // NO_OPTION, at the end of this chain, uses a fixed
                                    // subject-plus-count name.
                                    if (global_var.email_optn == "ALL_OPTION")
                                    {
                                        if (global_var.email_format == "ORIGINAL")
                                        {
                                            // ORIGINAL joins the archive name and count with no
                                            // separator. Archive "user1" with count 4 gives
                                            // "user14.pdf", and since the prefix is the same for
                                            // the whole folder, the names stay distinct.
                                            System.IO.File.WriteAllBytes(output_path + global_var.tgz_name + count + ".pdf", pdfBytes);
                                            foreach (Attachment attachment_file in eml_msg.Attachments)
                                            {
                                                // With SAVE_ATT_FOLDER, each attachment goes to the
                                                // shared PDF\\Attachments folder under its own name,
                                                // with no prefix for its mail. A failure is reported
                                                // and counted, and the loop moves on to the next
                                                // attachment.
                                                if (global_var.email_att == "SAVE_ATT_FOLDER")
                                                {
                                                    try
                                                    {
                                                        attachment_file.Save(pdfAttachmentsPath + att_file_name(attachment_file));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                if (global_var.email_att == "EMBED_ATT")
                                                {
                                                    // With EMBED_ATT, the attachment is saved to the
                                                    // temp folder first. attachment() then receives the
                                                    // PDF path without ".pdf" and the saved path, both
                                                    // built with att_file_name, so the two names match.
                                                    attachment_file.Save(attch_path + att_file_name(attachment_file));
                                                    attachment(output_path + global_var.tgz_name + count, attch_path + att_file_name(attachment_file));
                                                }
                                            }
                                        }
                                        else if(global_var.email_format == "SUBJECT")
                                        {
                                            // SUBJECT probes for a free name. If "Hello.pdf" and
                                            // "Hello(1).pdf" already exist, copyNumber climbs to 2
                                            // and the PDF is written as "Hello(2).pdf".
                                            if (System.IO.File.Exists(output_path + title_name.ToString() + ".pdf") == true)
                                            {
                                                int copyNumber = 1;
                                                while (System.IO.File.Exists(output_path + title_name.ToString() + "(" + copyNumber.ToString() + ")" + ".pdf"))
                                                {
                                                    copyNumber++;
                                                }
                                                System.IO.File.WriteAllBytes(output_path + title_name.ToString() + "(" + copyNumber.ToString() + ")" + ".pdf", pdfBytes);
                                                // The suffix is appended so that the attachment()
                                                // calls below build the same base path as the PDF
                                                // just written, for example "Hello(2)". The
                                                // StringBuilder is cleared after the mail.
                                                title_name.Append("(" + copyNumber.ToString() + ")");
                                            }
                                            else
                                            {
                                                // The plain subject name is used when no PDF with
                                                // that name exists yet. An empty filtered subject
                                                // gives the name ".pdf".
                                                System.IO.File.WriteAllBytes(output_path + title_name.ToString() + ".pdf", pdfBytes);
                                            }
                                            foreach (Attachment attachment_file in eml_msg.Attachments)
                                            {
                                                if (global_var.email_att == "SAVE_ATT_FOLDER")
                                                {
                                                    try
                                                    {
                                                        attachment_file.Save(pdfAttachmentsPath + att_file_name(attachment_file));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                if (global_var.email_att == "EMBED_ATT")
                                                {
                                                    attachment_file.Save(attch_path + att_file_name(attachment_file));
                                                    // title_name already carries any "(n)" suffix added
                                                    // above, so this path matches the PDF that was
                                                    // written.
                                                    attachment(output_path + title_name.ToString(), attch_path + att_file_name(attachment_file));
                                                }
                                            }
                                        }
                                        else if (global_var.email_format == "SUBDATE")
                                        {
                                            // The '/' in a custom date format is the current
                                            // culture's date separator, so Replace changes it only
                                            // where that separator is a slash. For 15 March 2024
                                            // under a slash culture, subject "Hello" gives
                                            // "Hello15-03-2024.pdf".
                                            string date = dt.ToString("dd/MM/yyyy");
                                            date = date.Replace("/", "-").Replace("\\", "-");
                                            // SUBDATE does no collision check. WriteAllBytes
                                            // replaces an existing file, so two mails with the
                                            // same subject and day leave a single PDF.
                                            System.IO.File.WriteAllBytes(output_path + title_name.ToString() + date + ".pdf", pdfBytes);
                                            foreach (Attachment attachment_file in eml_msg.Attachments)
                                            {
                                                if (global_var.email_att == "SAVE_ATT_FOLDER")
                                                {
                                                    try
                                                    {
                                                        attachment_file.Save(pdfAttachmentsPath + att_file_name(attachment_file));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                if (global_var.email_att == "EMBED_ATT")
                                                {
                                                    attachment_file.Save(attch_path + att_file_name(attachment_file));
                                                    attachment(output_path + title_name.ToString() + date, attch_path + att_file_name(attachment_file));
                                                }
                                            }
                                        }
                                        else if (global_var.email_format == "F_S_Dy")
                                        {
                                            string date = dt.ToString("yyyy/MM/dd");
                                            date = date.Replace("/", "-").Replace("\\", "-");
                                            var senderParts = from.ToString().Split('<');
                                            try
                                            {
                                                System.IO.File.WriteAllBytes(output_path + senderParts[1].Replace("\\", "").Replace(">", "").Replace("<", "") + title_name.ToString() + date + ".pdf", pdfBytes);
                                            }
                                            catch
                                            {
                                                // If the sender has no '<', the array has one
                                                // element and part [1] throws, so this catch writes
                                                // the name using the whole sender string. Any other
                                                // write failure also lands here, and a second
                                                // failure propagates out of the method.
                                                System.IO.File.WriteAllBytes(output_path + from.ToString().Replace("\\", "").Replace(">", "").Replace("<", "") + title_name.ToString() + date + ".pdf", pdfBytes);
                                            }
                                            foreach (Attachment attachment_file in eml_msg.Attachments)
                                            {
                                                if (global_var.email_att == "SAVE_ATT_FOLDER")
                                                {
                                                    try
                                                    {
                                                        attachment_file.Save(pdfAttachmentsPath + att_file_name(attachment_file));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                if (global_var.email_att == "EMBED_ATT")
                                                {
                                                    attachment_file.Save(attch_path + att_file_name(attachment_file));
                                                    // Last() is the address part when a '<' was present,
                                                    // or the whole sender string when it was not. Only
                                                    // '>' is removed before the name is built.
                                                    attachment(output_path + senderParts.Last().Replace(">", "") + title_name.ToString() + date, attch_path + att_file_name(attachment_file));
                                                }
                                            }
                                        }
                                        else if (global_var.email_format == "D_F_S")
                                        {
                                            string date = dt.ToString("dd/MM/yyyy");
                                            date = date.Replace("/", "-").Replace("\\", "-");
                                            string[] senderParts = null;
                                            // senderParts stays null only if ToString returns
                                            // null. In that case indexing it throws, and the catch
                                            // below takes over, just as it does for a sender with
                                            // no '<'.
                                            if (from.ToString() != null)
                                            {
                                                senderParts = from.ToString().Split('<');
                                            }
                                            try
                                            {
                                                System.IO.File.WriteAllBytes(output_path + date + senderParts[1].Replace("\\", "").Replace(">", "").Replace("<", "") + title_name.ToString() + ".pdf", pdfBytes);
                                            }
                                            catch
                                            {
                                                System.IO.File.WriteAllBytes(output_path + date + from.ToString().Replace("\\", "").Replace(">", "").Replace("<", "") + title_name.ToString() + ".pdf", pdfBytes);
                                            }
                                            foreach (Attachment attachment_file in eml_msg.Attachments)
                                            {
                                                if (global_var.email_att == "SAVE_ATT_FOLDER")
                                                {
                                                    try
                                                    {
                                                        attachment_file.Save(pdfAttachmentsPath + att_file_name(attachment_file));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                if (global_var.email_att == "EMBED_ATT")
                                                {
                                                    attachment_file.Save(attch_path + att_file_name(attachment_file));
                                                    // The base path passed here repeats the
                                                    // date-sender-subject order of the PDF name above.
                                                    attachment(output_path + date + senderParts.Last().Replace(">", "") + title_name.ToString() , attch_path + att_file_name(attachment_file));
                                                }
                                            }
                                        }
                                        else if (global_var.email_format == "D_S_F")
                                        {
                                            // D_S_F is the one format that puts the month first.
                                            // 15 March 2024 becomes "03-15-2024", followed by the
                                            // subject and then the sender.
                                            string date = dt.ToString("MM/dd/yyyy");
                                            date = date.Replace("/", "-").Replace("\\", "-");
                                            var senderParts = from.ToString().Split('<');
                                            try
                                            {
                                                System.IO.File.WriteAllBytes(output_path + date + title_name.ToString() + senderParts[1].Replace("\\", "").Replace(">", "").Replace("<", "") + ".pdf", pdfBytes);
                                            }
                                            catch
                                            {
                                                System.IO.File.WriteAllBytes(output_path + date + title_name.ToString() + from.ToString().Replace("\\", "").Replace(">", "").Replace("<", "") + ".pdf", pdfBytes);
                                            }
                                            foreach (Attachment attachment_file in eml_msg.Attachments)
                                            {
                                                if (global_var.email_att == "SAVE_ATT_FOLDER")
                                                {
                                                    try
                                                    {
                                                        attachment_file.Save(pdfAttachmentsPath + att_file_name(attachment_file));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                if (global_var.email_att == "EMBED_ATT")
                                                {
                                                    attachment_file.Save(attch_path + att_file_name(attachment_file));
                                                    attachment(output_path + date + title_name.ToString() + senderParts.Last().Replace(">", ""), attch_path + att_file_name(attachment_file));
                                                }
                                            }
                                        }
                                        else if (global_var.email_format == "Dy_S_F")
                                        {
                                            string date = dt.ToString("yyyy/MM/dd");
                                            date = date.Replace("/", "-").Replace("\\", "-");
                                            var senderParts = from.ToString().Split('<');
                                            try
                                            {
                                                // Split has already removed every '<', so part [1]
                                                // cannot contain one. Skipping that Replace here
                                                // gives the same name the other formats produce.
                                                System.IO.File.WriteAllBytes(output_path + date + title_name.ToString() + senderParts[1].Replace("\\", "").Replace(">", "") + ".pdf", pdfBytes);
                                            }
                                            catch
                                            {
                                                System.IO.File.WriteAllBytes(output_path + date + title_name.ToString() + from.ToString().Replace("\\", "").Replace(">", "").Replace("<", "") + ".pdf", pdfBytes);
                                            }
                                            foreach (Attachment attachment_file in eml_msg.Attachments)
                                            {
                                                if (global_var.email_att == "SAVE_ATT_FOLDER")
                                                {
                                                    try
                                                    {
                                                        attachment_file.Save(pdfAttachmentsPath + att_file_name(attachment_file));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                if (global_var.email_att == "EMBED_ATT")
                                                {
                                                    attachment_file.Save(attch_path + att_file_name(attachment_file));
                                                    attachment(output_path + date + title_name.ToString() + senderParts.Last().Replace(">", ""), attch_path + att_file_name(attachment_file));
                                                }
                                            }
                                        }
                                        else if (global_var.email_format == "Dy_S")
                                        {
                                            // Dy_S puts the year-month-day date before the subject
                                            // and leaves out the sender, for example
                                            // "2024-03-15Hello.pdf". A second mail with the same
                                            // subject on the same day replaces the first.
                                            string date = dt.ToString("yyyy/MM/dd");
                                            date = date.Replace("/", "-").Replace("\\", "-");
                                            System.IO.File.WriteAllBytes(output_path + date + title_name.ToString() + ".pdf", pdfBytes);
                                            foreach (Attachment attachment_file in eml_msg.Attachments)
                                            {
                                                if (global_var.email_att == "SAVE_ATT_FOLDER")
                                                {
                                                    try
                                                    {
                                                        attachment_file.Save(pdfAttachmentsPath + att_file_name(attachment_file));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                if (global_var.email_att == "EMBED_ATT")
                                                {
                                                    attachment_file.Save(attch_path + att_file_name(attachment_file));
                                                    attachment(output_path + date + title_name.ToString(), attch_path + att_file_name(attachment_file));
                                                }
                                            }
                                        }
                                    }
                                    else if (global_var.email_optn == "NO_OPTION")
                                    {
                                        // NO_OPTION names each PDF as subject plus count, for
                                        // example "Hello4.pdf". Every attachment is saved to the
                                        // top-level Attachments folder with no try, so a failed
                                        // save here ends pdf_convert with an exception.
                                        System.IO.File.WriteAllBytes(output_path + title_name.ToString() + count + ".pdf", pdfBytes);
                                        foreach (Attachment attachment_file in eml_msg.Attachments)
                                        {
                                            attachment_file.Save(att_path + att_file_name(attachment_file));
                                        }
                                    }
                                    // count goes up for every processed .eml. mail_count, which
                                    // drives the trial cap and the NO_OPTION follow-up, counts
                                    // .eml files only.
                                    count++;
                                    global_var.mail_count++;
                                    // Clearing happens after every use of title_name for this
                                    // mail, including the attachment() calls, so the next subject
                                    // starts empty.
                                    title_name.Clear();
                                }
                            }
                            else if (file.Extension == ".meta")
                            {
                                if (global_var.stop)
                                {
                                    break;
                                }
                                // mail_count grows only with .eml files, so in a folder that holds
                                // only .meta files this cap is never reached.
                                if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                {
                                    if (global_var.mail_count >= 20)
                                    {
                                        break;
                                    }
                                }
                                if (!global_var.stop)
                                {
                                    while (global_var.pause)
                                    {
                                        Application.DoEvents();
                                    }
                                    // .meta files are handled only in the Briefcase and Tasks
                                    // folders. In any other folder they are skipped, and count
                                    // does not advance.
                                    if (global_var.chk_folder[k, k + 1] == "Briefcase")
                                    {
                                        fileName = file.Name;
                                        // The .meta file is JSON. This branch reads subject,
                                        // sender and Path, and Path, with a capital P, must be
                                        // present because it is split below.
                                        string metaText = System.IO.File.ReadAllText(tempDir + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\" + fileName);
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        string subject = json["subject"];
                                        string date = json["date"];
                                        string sender = json["sender"];
                                        string metadata = json["metadata"];
                                        string path = json["Path"];
                                        string[] pathParts = path.Split('/');
                                        // Only entries whose Path contains "Briefcase" produce
                                        // output. Any other entry only advances count.
                                        if (path.Contains("Briefcase"))
                                        {
                                            // A synthetic message is built so the Briefcase entry
                                            // can go through the same HTML-to-PDF path as mail.
                                            // The sender fills both To and From.
                                            MailMessage newMail = new MailMessage();
                                            newMail.To = sender;
                                            newMail.From = sender;
                                            newMail.Subject = subject;
                                            // The Briefcase file lies beside its .meta under the last
                                            // part of Path ("report.pdf" for "/Briefcase/report.pdf")
                                            // and is attached from there.
                                            try
                                            {
                                                newMail.Attachments.Add(new Attachment(tempDir + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\" + pathParts[pathParts.Length - 1]));
                                            }
                                            catch { }
                                            // The empty catch above means a Briefcase file that
                                            // cannot be attached still yields a PDF with just the
                                            // header and subject.
                                            HtmlSaveOptions htmlsave = new HtmlSaveOptions()
                                            {
                                                HtmlFormatOptions = HtmlFormatOptions.WriteHeader | HtmlFormatOptions.WriteCompleteEmailAddress
                                            };
                                            // title_name is empty here, so the staging file is
                                            // named only by the count, for example "(7).html".
                                            newMail.Save(tempDir + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\" + title_name.ToString() + "(" + count + ")" + ".html", htmlsave);
                                            var html_doc_detail = System.IO.File.ReadAllText(tempDir + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\" + title_name.ToString() + "(" + count + ")" + ".html");
                                            var htmlToPdfConverter = new NReco.PdfGenerator.HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdfConverter.GeneratePdf(html_doc_detail);
                                            if (global_var.email_format == "SUBJECT")
                                            {
                                                // The Briefcase output name uses the archive name
                                                // and count rather than the subject. Archive "user1"
                                                // with count 7 gives "user1(7).pdf".
                                                System.IO.File.WriteAllBytes(output_path + global_var.tgz_name + "(" + count + ")" + ".pdf", pdfBytes);
                                                foreach (Attachment attachment_file in newMail.Attachments)
                                                {
                                                    if (global_var.email_att == "SAVE_ATT_FOLDER")
                                                    {
                                                        try
                                                        {
                                                            attachment_file.Save(pdfAttachmentsPath + att_file_name(attachment_file));
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            failed = true;
                                                            MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                        }
                                                    }
                                                    if (global_var.email_att == "EMBED_ATT")
                                                    {
                                                        attachment_file.Save(attch_path + att_file_name(attachment_file));
                                                        attachment(output_path + global_var.tgz_name + "(" + count + ")", attch_path + att_file_name(attachment_file));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Any other format shows a warning and breaks out of
                                                // the file loop. The rest of this folder is skipped,
                                                // and processing continues with the next entry.
                                                MessageBox.Show("Please select SUBJECT naming format", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                break;
                                            }
                                        }
                                        count++;
                                    }
                                    else if (global_var.chk_folder[k, k + 1] == "Tasks")
                                    {
                                        fileName = file.Name;
                                        string metaText = System.IO.File.ReadAllText(tempDir + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[k, k + 1] + "\\" + fileName);
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        string metadata = json["metadata"];
                                        // Only task metadata containing "VALUE=DATE" becomes a
                                        // task. Other task entries just advance count.
                                        if (metadata.Contains("VALUE=DATE"))
                                        {
                                            string subject = json["subject"];
                                            Regex regex = new Regex(@"VALUE=DATE");
                                            int dateCount = 0;
                                            string[] dates = new string[50];
                                            // Each match is cut from its own position and split on
                                            // ':', and the first eight characters of part [1] are
                                            // read as yyyyMMdd. For example,
                                            // "VALUE=DATE:20240315\r\nDUE;VALUE=DATE:20240322"
                                            // gives "2024-03-15" from the first match and
                                            // "2024-03-22" from the second.
                                            foreach (Match match in regex.Matches(metadata))
                                            {
                                                string dateText = metadata.Substring(match.Index);
                                                string[] dateParts = dateText.Split(':');
                                                string compactDate = dateParts[1];
                                                string isoDate = compactDate.Substring(0, 4) + "-" + compactDate.Substring(4, 2) + "-" + compactDate.Substring(6, 2);
                                                dates[dateCount] = isoDate;
                                                dateCount++;
                                            }
                                            // The first date found is used as the start and the
                                            // second as the due date. With only one match,
                                            // dates[1] is null, and Convert.ToDateTime(null)
                                            // returns DateTime.MinValue.
                                            string startText = dates[0];
                                            string dueText = dates[1];
                                            // The dates are parsed in ISO year-month-day form,
                                            // which Convert.ToDateTime reads the same way under
                                            // any culture.
                                            DateTime startDate = Convert.ToDateTime(startText);
                                            DateTime dueDate = Convert.ToDateTime(dueText);
                                            var newMail = new MailMessage();
                                            newMail.Date = startDate;
                                            newMail.Date = dueDate;
                                            newMail.Subject = subject;
                                            if (global_var.email_format == "SUBJECT")
                                            {
                                                // The task is saved as an Outlook .msg with an empty
                                                // body, not as a PDF. Archive "user1" with count 12
                                                // gives "user1(12).msg" in the folder's output
                                                // directory.
                                                MapiTask task = new MapiTask(subject, "", startDate, dueDate);
                                                task.Save(output_path + global_var.tgz_name + "(" + count + ")" + ".msg", TaskSaveFormat.Msg);
                                            }
                                            else
                                            {
                                                // As with Briefcase, any format other than SUBJECT
                                                // stops this folder's file loop after a single
                                                // warning.
                                                MessageBox.Show("Please select SUBJECT naming format", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                break;
                                            }
                                        }
                                        count++;
                                    }
                                }
                            }
                        }
                        // The follow-up runs only for NO_OPTION and only when at least one mail
                        // was converted in this folder, which includes folders cut short by the
                        // trial cap.
                        if (global_var.email_optn == "NO_OPTION" && global_var.mail_count > 0)
                        {
                            // mrg_pdf is passed the archive's PDF directory and the archive name.
                            mrg_pdf(global_var.output + global_var.output_name + "\\PDF\\" + global_var.tgz_name, global_var.tgz_name);
                            if (System.IO.Directory.Exists(global_var.output + global_var.output_name + "\\"))
                            {
                                if (global_var.email_att == "EMBED_ATT")
                                {
                                    // With EMBED_ATT, mrg_attch is given a path for this archive
                                    // under the output root and the top-level Attachments folder.
                                    mrg_attch((global_var.output + global_var.output_name + "\\" + global_var.tgz_name), (global_var.output + global_var.output_name + "\\Attachments"));
                                }
                            }
                        }
                    }
                }
                // tgz_name still holds the last processed archive here, so the sweep covers that
                // archive's folder directories. A directory with nothing in it, such as one whose
                // folder held only .ics files, is removed.
                if (System.IO.Directory.Exists(global_var.output + global_var.output_name + "\\PDF\\" + global_var.tgz_name + "\\"))
                foreach (string dir in System.IO.Directory.GetDirectories(global_var.output + global_var.output_name + "\\PDF\\" + global_var.tgz_name + "\\"))
                {
                    DirectoryInfo dri = new DirectoryInfo(dir);
                    FileSystemInfo[] files = dri.GetFileSystemInfos();
                    if (files.Length == 0)
                    {
                        // Directory.Delete without recursion works because the directory was just
                        // found to be empty.
                        Directory.Delete(dir);
                    }
                }
                // Under NO_OPTION, the whole PDF tree is deleted, including the per-mail PDFs and
                // PDF\\Attachments. The top-level Attachments folder lies outside it and stays.
                if (global_var.email_optn == "NO_OPTION" && System.IO.Directory.Exists(global_var.output + global_var.output_name + "\\PDF"))
                    System.IO.Directory.Delete(global_var.output + global_var.output_name + "\\PDF", true);
                // The success message depends only on failed. The SUBJECT-format warnings do not
                // set failed, so a run that skipped folders can still report success.
                if (!failed)
                    MessageBox.Show("Conversion Done Successfully!" + System.Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // frmclose is reset only when the conversion actually ran, that is, when stop was
                // not set on entry.
                global_var.frmclose = false;
            }
        }

        /// <summary>
        /// Builds the file name used for both saving an attachment and passing its path on. The
        /// colons are removed and then any directory part is dropped, so "C:\\docs\\a:b.txt"
        /// becomes "C\\docs\\ab.txt" and then "ab.txt". Each call returns the same value for the
        /// same attachment.
        /// </summary>
        private static string att_file_name(Attachment attachment_file)
        {
            return System.IO.Path.GetFileName(attachment_file.Name.Replace(":", ""));
        }
    }
}
