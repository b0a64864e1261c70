/*
 * Converts exported mailbox folders, staged as .eml and JSON .meta files under the temp path, into
 * per-folder MSG or EML output using Aspose.Email. global_var.convert_format picks the output
 * format and global_var.email_format picks the naming scheme. msg_eml walks the rows of
 * global_var.chk_folder, where [i, i] holds an archive path and [i, i + 1] a folder name. For each
 * folder it loads every staged file, rebuilds it as a new message or MAPI task, copies attachments
 * through a temp directory and saves it under a name built from subject, date and sender. Every
 * other piece of shared state lives in static global_var fields: stop and pause are polled between
 * files, lic and mail_count enforce the per-folder item limit, and current names and totals are
 * published while the loop runs.
 */
using Aspose.Email;
using Aspose.Email.Mail;
using Aspose.Email.Outlook;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZimbraExpoprtnw
{
    /// <summary>
    /// Static-only holder for the conversion routine; it keeps no instance state, and everything it
    /// reads or writes lives in global_var or on disk.
    /// </summary>
    partial class Conversion
    {
        /// <summary>
        /// Runs the whole conversion synchronously on the calling thread, which is why pausing has
        /// to pump Windows messages itself. It expects global_var.pos, chk_folder, output,
        /// output_name, convert_format and email_format to be set beforehand; any convert_format
        /// other than "MSG" takes the EML path.
        /// </summary>
        public static void msg_eml()
        {
            // The Aspose licence is applied on every call, before any Aspose message object is
            // created; it has nothing to do with the item-limit check on global_var.lic further
            // down.
            Aspose.Email.License pdflic = new Aspose.Email.License();
            pdflic.SetLicense("Aspose.Email.lic");
            // If stop was already requested, the method returns without creating directories,
            // converting anything or showing the completion box.
            if (global_var.stop == false)
            {
                // Shared scratch folder for attachments: each attachment is written here under the
                // name from AttachmentFileName and then read back by path into the new message, so
                // two attachments with the same cleaned name reuse one file.
                Directory.CreateDirectory(Path.GetTempPath() + @"\ZIMBRA_Attachments");
                string atchpath = Path.GetTempPath() + @"\ZIMBRA_Attachments\";
                // Holds the filtered subject of the current .eml file; it is reused across files
                // and folders and emptied after each converted message, so every name built from
                // it sees only the current subject.
                StringBuilder sb = new StringBuilder();
                string temp_path = Path.GetTempPath();
                int k = 0;
                // j is declared outside both folder loops, so it keeps counting across folders; in
                // the EML path it becomes the number in saved task file names.
                int j = 0;
                // Set when a folder or an item could not be converted, so that the completion box
                // is not shown after the error box.
                bool failed = false;
                // Exact, case-sensitive comparison: only "MSG" selects this branch, and every
                // other value, including "msg", runs the EML branch.
                if (global_var.convert_format == "MSG")
                {
                    int row;
                    row = 0;
                    // nameSuffix is the suffix found by the free-name probes; each probe restarts it
                    // at 1, so its value never carries from one message to the next.
                    int nameSuffix = 0;
                    // Each row of chk_folder describes one selected folder: [row, row] is the
                    // archive path and [row, row + 1] the folder name. With pos = 3, rows 0, 1 and 2
                    // are read, for example [1, 1] and [1, 2] for the second row.
                    for (row = 0; row < global_var.pos; row++)
                    {
                        // Any exception thrown while handling a folder ends that folder with an
                        // error box and the loop moves on to the next row, so one unreadable file
                        // skips the rest of its folder rather than the whole run.
                        try
                        {
                            // Stop is checked once per folder here and again before every file
                            // below, so a stop request takes effect before the next file is
                            // opened.
                            if (global_var.stop == true)
                            {
                                break;
                            }
                            global_var.tgz_name = Path.GetFileNameWithoutExtension(global_var.chk_folder[row, row]);
                            // Only folders whose trimmed name contains neither word get an output
                            // directory, so a folder called "Old Calendar" also gets none; the
                            // exact-name checks below decide which folders are skipped.
                            if (!global_var.chk_folder[row, (row + 1)].Trim().Contains("Calendar") && !global_var.chk_folder[row, (row + 1)].Trim().Contains("Contacts"))
                            {
                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MSG\" + global_var.tgz_name + @"\" + global_var.chk_folder[row, (row + 1)].Trim());
                            }
                            string outputPath = global_var.output + global_var.output_name + @"\MSG\" + global_var.tgz_name + @"\" + global_var.chk_folder[row, (row + 1)].Trim() + @"\";
                            // The current archive path and folder name are copied into shared
                            // state so they can be read from global_var while this folder is in
                            // progress.
                            global_var.chk_folder_name = global_var.chk_folder[row, row];
                            global_var.tgz_folder_name = global_var.chk_folder[row, (row + 1)];
                            Directory.CreateDirectory(temp_path);
                            // Both counters restart per folder, so the item limit below applies to
                            // each folder separately: in limited mode, two folders of 30 mails
                            // each yield 20 converted mails from each.
                            global_var.total_count = 0;
                            global_var.mail_count = 0;

                            // Calendar and Contacts folders produce no files: both branches are
                            // empty, and only the final else converts anything.
                            if (global_var.chk_folder[row, (row + 1)] == "Calendar")
                            {
                            }
                            else if (global_var.chk_folder[row, (row + 1)] == "Contacts")
                            {
                            }
                            else
                            {
                                Directory.CreateDirectory(temp_path + @"BelvotoZimbraConversion\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[row, (row + 1)].Trim() + @"\");
                                // Source directory in the staging area under the temp path, keyed
                                // by archive name and trimmed folder name; if it is missing,
                                // GetFiles throws and the folder-level catch skips the folder.
                                DirectoryInfo msg_zimbra_export = new DirectoryInfo(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row, (row + 1)].Trim() + @"\");
                                int count = 0;
                                // The three scans are concatenated in order, so all .eml files are
                                // processed first, then .meta, then .ics. Union compares FileInfo
                                // objects by reference, which here removes nothing. .ics files are
                                // listed but no branch below handles them, so they produce no
                                // output.
                                FileInfo[] files = ((msg_zimbra_export.GetFiles("*.eml")).Union(msg_zimbra_export.GetFiles("*.meta")).Union(msg_zimbra_export.GetFiles("*.ics"))).ToArray();
                                // total_count reflects every listed file, .ics included, from a
                                // second scan of the same directory; it is set once per folder,
                                // before conversion starts.
                                global_var.total_count = (msg_zimbra_export.GetFiles("*.eml")).Union(msg_zimbra_export.GetFiles("*.meta")).Union(msg_zimbra_export.GetFiles("*.ics")).ToArray().Length;
                                // fileName holds the bare file name of the current item; the full source
                                // path is rebuilt from the staging root, archive and folder name
                                // each time it is used.
                                string fileName = "";
                                foreach (FileInfo file in files)
                                {
                                    if (file.Extension == ".eml")
                                    {
                                        // Stop and the limit both break out of the file loop only;
                                        // the outer for loop then checks stop itself before
                                        // starting the next folder.
                                        if (global_var.stop == true)
                                        {
                                            break;
                                        }
                                        // Either of these two lic values puts the run in limited
                                        // mode; any other value converts without a count limit.
                                        if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                        {

                                            // mail_count counts converted items in this folder;
                                            // once it reaches 20 the loop ends, so items 0 to 19
                                            // are converted and the 21st file ends the folder.
                                            if (global_var.mail_count >= 20)
                                            {
                                                break;
                                            }
                                        }
                                        if (global_var.stop == false)
                                        {
                                            // Busy-waits while paused, pumping Windows messages so
                                            // the form stays responsive and can clear pause. stop
                                            // is not read inside this loop, so a stop pressed
                                            // while paused takes effect only after resuming, at
                                            // the next file.
                                            while (global_var.pause)
                                            {
                                                Application.DoEvents();
                                            }

                                            fileName = file.Name;

                                            // Aspose parses the staged .eml into a MailMessage; an
                                            // unreadable file throws here and ends this folder
                                            // through the folder-level catch.
                                            MailMessage mail = MailMessage.Load(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row, (row + 1)] + @"\" + fileName);
                                            Aspose.Email.Mail.MailAddress emailfrom = mail.From;
                                            // The message date feeds the date parts of the names.
                                            DateTime mailDate = mail.Date;
                                            // Aspose's MailAddress accepts a string by implicit
                                            // conversion, so a message with no sender still gets
                                            // an address that the sender-based names can use.
                                            if (emailfrom == null)
                                            {
                                                emailfrom = "example@example.com";
                                            }
                                            // Keeps only ASCII letters, digits, '.', '_', space
                                            // and '-', which removes the characters Windows
                                            // forbids in file names. For example, the subject "Re:
                                            // Q3/Plan?" becomes "Re Q3Plan". The result may be
                                            // empty, and then the name is made of the other parts
                                            // alone.
                                            string subject = mail.Subject;
                                            foreach (char c in subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                    sb.Append(c);
                                            }
                                            // A new message is built instead of saving the loaded
                                            // one, so only To, From, both bodies, Subject, Date
                                            // and the re-added attachments reach the output; other
                                            // headers such as Cc are not copied.
                                            Aspose.Email.Mail.MailMessage newMail = new Aspose.Email.Mail.MailMessage();

                                            newMail.To = mail.To;
                                            // If the loaded From value cannot be assigned, the
                                            // fixed address is used instead so the save can still
                                            // go ahead.
                                            try
                                            {
                                                newMail.From = mail.From;
                                            }
                                            catch (Exception)
                                            {
                                                newMail.From = "example@example.com";
                                            }

                                            newMail.HtmlBody = mail.HtmlBody;
                                            newMail.Body = mail.Body;
                                            newMail.Subject = mail.Subject;
                                            // If assigning the subject throws, "NoSubject" is
                                            // used; the file-name parts still come from the
                                            // filtered subject in sb.
                                            try
                                            {
                                                newMail.Subject = mail.Subject;
                                            }
                                            catch
                                            {
                                                newMail.Subject = "NoSubject";
                                            }
                                            // Keeps the original sent date on the new message
                                            // rather than the time of conversion.
                                            newMail.Date = mail.Date;
                                            if (global_var.convert_format == "MSG")
                                            {
                                                // ORIGINAL names files by archive and position only,
                                                // so the names never depend on message content.
                                                if (global_var.email_format == "ORIGINAL")
                                                {

                                                    // Each attachment has its own try, so an attachment
                                                    // that fails to save or reload is dropped while the
                                                    // others and the message itself are still written.
                                                    foreach (Attachment data in mail.Attachments)
                                                    {
                                                        try
                                                        {
                                                            // The attachment is written to the shared scratch
                                                            // folder and then attached again from that file, so
                                                            // in the output it carries the cleaned name from
                                                            // AttachmentFileName.
                                                            data.Save(atchpath + AttachmentFileName(data));
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                        }
                                                        catch { }
                                                    }

                                                    // count is the per-folder index of converted .eml
                                                    // files, starting at 0: the third message of archive
                                                    // "user1" becomes "user1(2).msg".
                                                    newMail.Save(outputPath + global_var.tgz_name + "(" + count + ").msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                }
                                                else if (global_var.email_format == "SUBDATE")
                                                {
                                                    // In a custom format, "/" is replaced by the current
                                                    // culture's date separator, so the text may already
                                                    // use '-' or '.'; the Replace calls turn any slash
                                                    // into '-'. For 5 March 2024 under a culture that
                                                    // uses '/', "05/03/2024" becomes "05-03-2024".
                                                    string dateString = mailDate.ToString("dd/MM/yyyy");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");
                                                    // One try covers the whole attachment loop, so the
                                                    // first failing attachment stops the ones after it,
                                                    // but the message is still saved with those already
                                                    // added.
                                                    try
                                                    {
                                                        foreach (Attachment data in mail.Attachments)
                                                        {
                                                            data.Save(atchpath + AttachmentFileName(data));
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                        }
                                                    }
                                                    catch { }
                                                    try
                                                    {
                                                        // The name is the subject followed by the day-first
                                                        // date, e.g. "Re Q3Plan05-03-2024.msg"; no existence
                                                        // check is made, and a failed save shows an error box.
                                                        newMail.Save(outputPath + sb.ToString() + dateString + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                                else if (global_var.email_format == "SUBJECT")
                                                {
                                                    // SUBJECT names files by filtered subject only, so
                                                    // repeated subjects are told apart by a numeric
                                                    // suffix.
                                                    try
                                                    {
                                                        foreach (Attachment data in mail.Attachments)
                                                        {
                                                            data.Save(atchpath + AttachmentFileName(data));
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                        }
                                                    }
                                                    catch { }
                                                    // If "Report.msg" already exists, probing starts at
                                                    // "Report(1).msg" and counts up until a free name is
                                                    // found: with "Report.msg" and "Report(1).msg"
                                                    // present, the message is saved as "Report(2).msg".
                                                    if (File.Exists(outputPath + sb.ToString() + ".msg"))
                                                    {
                                                        nameSuffix = 1;
                                                        while (File.Exists(outputPath + sb.ToString() + "(" + nameSuffix.ToString() + ").msg"))
                                                        {
                                                            nameSuffix++;
                                                        }

                                                        newMail.Save(outputPath + sb.ToString() + "(" + nameSuffix.ToString() + ").msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                    }
                                                    else
                                                    {
                                                        newMail.Save(outputPath + sb.ToString() + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                    }

                                                }
                                                else if (global_var.email_format == "FROM_SUB_DATEy")
                                                {
                                                    // Year-first date for this scheme, e.g.
                                                    // "2024-03-05", so the names sort by date in a plain
                                                    // listing.
                                                    string dateString = mailDate.ToString("yyyy/MM/dd");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");
                                                    try
                                                    {
                                                        foreach (Attachment data in mail.Attachments)
                                                        {
                                                            data.Save(atchpath + AttachmentFileName(data));
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                        }
                                                    }
                                                    catch { }
                                                    try
                                                    {

                                                        // The sender's text form is split at '<', and the
                                                        // part after it, with '>' removed, is the bare
                                                        // address: "Name <addr>" gives "addr". Without a
                                                        // '<', index 1 is out of range and the catch below
                                                        // builds the name from the whole text.
                                                        string[] senderParts = emailfrom.ToString().Split('<');
                                                        if (File.Exists(outputPath + senderParts[1].Replace(">", "") + sb.ToString() + dateString + ".msg"))
                                                        {
                                                            // Same probe as in SUBJECT: the first free name
                                                            // among "...(1).msg", "...(2).msg" and so on is
                                                            // used.
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + senderParts[1].Replace(">", "") + sb.ToString() + dateString + "(" + nameSuffix.ToString() + ").msg"))
                                                            {
                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + senderParts[1].Replace(">", "") + sb.ToString() + dateString + "(" + nameSuffix.ToString() + ").msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                        else
                                                        {
                                                            newMail.Save(outputPath + senderParts[1].Replace(">", "") + sb.ToString() + dateString + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // The fallback name uses the full sender text with
                                                        // '<' and '>' removed and '\' changed to '-'. A
                                                        // failure here is not caught by this branch and ends
                                                        // the folder through the folder-level catch.
                                                        newMail.Save(outputPath + emailfrom.ToString().Replace(">", "").Replace(@"\", "-").Replace("<", "") + sb.ToString() + dateString + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                    }
                                                }
                                                else if (global_var.email_format == "DATE_SUB_FROM")
                                                {
                                                    // DATE_SUB_FROM puts a day-first date, then the bare
                                                    // sender address, then the subject, e.g.
                                                    // "05-03-2024addrRe Q3Plan.msg".
                                                    string dateString = mailDate.ToString("dd/MM/yyyy");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");
                                                    try
                                                    {
                                                        foreach (Attachment data in mail.Attachments)
                                                        {
                                                            data.Save(atchpath + AttachmentFileName(data));
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                        }
                                                    }
                                                    catch { }
                                                    try
                                                    {

                                                        // Same address extraction as in FROM_SUB_DATEy; a
                                                        // sender text without '<' sends control to the
                                                        // catch.
                                                        string[] senderParts = emailfrom.ToString().Split('<');
                                                        if (File.Exists(outputPath + dateString + senderParts[1].Replace(">", "") + sb.ToString() + ".msg"))
                                                        {
                                                            // Probe for the first free numbered name, as in
                                                            // SUBJECT.
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + dateString + senderParts[1].Replace(">", "") + sb.ToString() + "(" + nameSuffix.ToString() + ").msg"))
                                                            {
                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + dateString + senderParts[1].Replace(">", "") + sb.ToString() + "(" + nameSuffix.ToString() + ").msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                        else
                                                        {
                                                            newMail.Save(outputPath + dateString + senderParts[1].Replace(">", "") + sb.ToString() + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // The fallback keeps the date first and uses the
                                                        // cleaned full sender text in place of the bare
                                                        // address.
                                                        newMail.Save(outputPath + dateString + emailfrom.ToString().Replace(">", "").Replace(@"\", "-").Replace("<", "") + sb.ToString() + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                    }
                                                }
                                                else if (global_var.email_format == "DATEm_SUB_FROM")
                                                {
                                                    // DATEm_SUB_FROM puts a month-first date before the
                                                    // subject and the address: 5 March 2024 gives
                                                    // "03-05-2024Re Q3Planaddr.msg".
                                                    string dateString = mailDate.ToString("MM/dd/yyyy");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");
                                                    try
                                                    {
                                                        foreach (Attachment data in mail.Attachments)
                                                        {
                                                            data.Save(atchpath + AttachmentFileName(data));
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                        }
                                                    }
                                                    catch { }
                                                    try
                                                    {

                                                        // The bare address is the part after '<' with '>'
                                                        // removed; no '<' sends control to the catch.
                                                        string[] senderParts = emailfrom.ToString().Split('<');
                                                        if (File.Exists(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + ".msg"))
                                                        {
                                                            // Probe for the first free numbered name.
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + "(" + nameSuffix.ToString() + ").msg"))
                                                            {
                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + "(" + nameSuffix.ToString() + ").msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                        else
                                                        {
                                                            newMail.Save(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // The fallback swaps the bare address for the full
                                                        // sender text with '<', '>' removed and '\' changed
                                                        // to '-'.
                                                        newMail.Save(outputPath + dateString + sb.ToString() + emailfrom.ToString().Replace(">", "").Replace(@"\", "-").Replace("<", "") + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                    }
                                                }
                                                else if (global_var.email_format == "DATEy_SUB_FROM")
                                                {
                                                    // DATEy_SUB_FROM: year-first date, subject, then
                                                    // address, e.g. "2024-03-05Re Q3Planaddr.msg".
                                                    string dateString = mailDate.ToString("yyyy/MM/dd");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");
                                                    try
                                                    {
                                                        foreach (Attachment data in mail.Attachments)
                                                        {
                                                            data.Save(atchpath + AttachmentFileName(data));
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                        }
                                                    }
                                                    catch { }

                                                    try
                                                    {

                                                        // Bare address extraction, as in the other
                                                        // sender-based schemes.
                                                        string[] senderParts = emailfrom.ToString().Split('<');
                                                        if (File.Exists(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + ".msg"))
                                                        {
                                                            // Probe for the first free numbered name.
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + "(" + nameSuffix.ToString() + ").msg"))
                                                            {
                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + "(" + nameSuffix.ToString() + ").msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                        else
                                                        {
                                                            newMail.Save(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // The fallback uses the cleaned full sender text
                                                        // after the date and subject.
                                                        newMail.Save(outputPath + dateString + sb.ToString() + emailfrom.ToString().Replace(">", "").Replace(@"\", "-").Replace("<", "") + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                    }
                                                }
                                                else if (global_var.email_format == "DATEy_SUB")
                                                {
                                                    // DATEy_SUB uses only the year-first date and the
                                                    // subject, e.g. "2024-03-05Re Q3Plan.msg"; the
                                                    // sender plays no part in the name.
                                                    string dateString = mailDate.ToString("yyyy/MM/dd");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");
                                                    try
                                                    {
                                                        foreach (Attachment data in mail.Attachments)
                                                        {
                                                            data.Save(atchpath + AttachmentFileName(data));
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                        }
                                                    }
                                                    catch { }
                                                    try
                                                    {

                                                        // Probe for the first free numbered name.
                                                        if (File.Exists(outputPath + dateString + sb.ToString() + ".msg"))
                                                        {
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + dateString + sb.ToString() + "(" + nameSuffix.ToString() + ").msg"))
                                                            {
                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + dateString + sb.ToString() + "(" + nameSuffix.ToString() + ").msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                        else
                                                        {
                                                            newMail.Save(outputPath + dateString + sb.ToString() + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                }
                                            }
                                            // These three steps run for every .eml that gets this
                                            // far, whatever the scheme, so numbering and the limit
                                            // also count messages whose save failed in the
                                            // scheme's own catch.
                                            count++;
                                            sb.Clear();
                                            global_var.mail_count = global_var.mail_count + 1;
                                        }
                                    }
                                    else if (file.Extension == ".meta")
                                    {
                                        // .meta files hold JSON descriptions of non-mail items;
                                        // only those in the Briefcase and Tasks folders are turned
                                        // into files, and .meta files in any other folder are
                                        // passed over.
                                        if (global_var.stop == true)
                                        {
                                            break;
                                        }
                                        // Same limit as for .eml files and the same mail_count, so
                                        // mails and items together count toward 20.
                                        if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                        {

                                            if (global_var.mail_count >= 20)
                                            {
                                                break;
                                            }
                                        }
                                        if (global_var.stop == false)
                                        {
                                            while (global_var.pause)
                                            {
                                                Application.DoEvents();
                                            }
                                            // Exact folder-name match, unlike the trimmed checks
                                            // used when creating directories.
                                            if (global_var.chk_folder[row, (row + 1)] == "Briefcase")
                                            {
                                                fileName = file.Name;
                                                // The .meta text is parsed as JSON; the keys read
                                                // are "subject", "date", "sender", "metadata" and
                                                // "Path", and a key absent from the object yields
                                                // null.
                                                string metaText = File.ReadAllText(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row, (row + 1)] + @"\" + fileName);
                                                dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(metaText);
                                                string subject = json["subject"];
                                                string date = json["date"];
                                                string sender = json["sender"];
                                                string metadata = json["metadata"];
                                                string path = json["Path"];
                                                // Path is the item's location inside the mailbox;
                                                // only items whose Path mentions Briefcase are
                                                // written.
                                                string[] pathParts = path.Split('/');
                                                if (path.Contains("Briefcase"))
                                                {
                                                    Aspose.Email.Mail.MailMessage newMail = new Aspose.Email.Mail.MailMessage();

                                                    // The sender string becomes both recipient and
                                                    // sender through Aspose's implicit string-to-address
                                                    // conversion.
                                                    newMail.To = sender;
                                                    newMail.From = sender;
                                                    newMail.Subject = subject;
                                                    // Briefcase items are saved only under the SUBJECT
                                                    // scheme, and they are named by archive and count as
                                                    // in ORIGINAL rather than by subject.
                                                    if (global_var.email_format == "SUBJECT")
                                                    {
                                                        // The Briefcase file lies beside its .meta under the
                                                        // last part of Path ("report.pdf" for
                                                        // "/Briefcase/report.pdf") and is attached from there.
                                                        try
                                                        {
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row, (row + 1)] + @"\" + pathParts[pathParts.Length - 1]));
                                                        }
                                                        catch { }
                                                        if (global_var.email_format == "SUBJECT")
                                                        {
                                                            // Saved as "user1(n).msg", where n is the same
                                                            // per-folder count used for .eml files.
                                                            newMail.Save(outputPath + global_var.tgz_name + "(" + count + ").msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                                            count++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Any other scheme shows a warning, and the break
                                                        // leaves the file loop, so the rest of this folder
                                                        // is skipped; a later folder with such items shows
                                                        // the warning again.
                                                        MessageBox.Show("Please select SUBJECT naming format", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                        break;
                                                    }
                                                }

                                            }
                                            else if (global_var.chk_folder[row, (row + 1)] == "Tasks")
                                            {
                                                // Tasks are rebuilt from the iCalendar-style
                                                // "metadata" text; only items whose metadata
                                                // contains "VALUE=DATE" produce a file.
                                                fileName = file.Name;
                                                string metaText = File.ReadAllText(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row, (row + 1)] + @"\" + fileName);
                                                dynamic json = JsonConvert.DeserializeObject(metaText);
                                                string metadata = json["metadata"];

                                                if (metadata.Contains("VALUE=DATE"))
                                                {
                                                    string subject = json["subject"];
                                                    Regex myRegex = new Regex("VALUE=DATE");
                                                    int dateCount = 0;
                                                    // Room for 50 dates; each "VALUE=DATE" occurrence
                                                    // fills the next slot in order of appearance.
                                                    string[] dates = new string[50];
                                                    foreach (Match match in myRegex.Matches(metadata))
                                                    {
                                                        string dateText = metadata.Substring(match.Index);
                                                        // The text after the first ':' in the slice is read
                                                        // as a compact date whose first eight characters are
                                                        // year, month and day: "20240305" becomes
                                                        // "2024-03-05".
                                                        string[] dateParts = dateText.Split(':');
                                                        string compactDate = dateParts[1];
                                                        string isoDate = compactDate.Substring(0, 4) + "-" + compactDate.Substring(4, 2) + "-" + compactDate.Substring(6, 2);
                                                        dates[dateCount] = isoDate;
                                                        dateCount++;
                                                    }
                                                    // The first two dates found are taken as start and
                                                    // due date, so their order in the metadata decides
                                                    // which is which.
                                                    string startText = dates[0];
                                                    string dueText = dates[1];
                                                    // Convert.ToDateTime parses with the current
                                                    // culture, and the year-first form built above is
                                                    // accepted in common cultures. If only one date was
                                                    // found, dates[1] is null, and Convert.ToDateTime
                                                    // returns DateTime.MinValue for it.
                                                    DateTime st = Convert.ToDateTime(startText);
                                                    DateTime et = Convert.ToDateTime(dueText);
                                                    MailMessage newMail = new MailMessage();

                                                    newMail.Date = st;
                                                    newMail.Date = et;
                                                    newMail.Subject = subject;
                                                    if (global_var.email_format == "SUBJECT")
                                                    {
                                                        // A MAPI task is built from the subject, an empty
                                                        // body and the two dates, and is saved in MSG form.
                                                        MapiTask task = new MapiTask(subject, "", st, et);
                                                        // Named like ORIGINAL output, "user1(n).msg", with n
                                                        // shared with this folder's .eml numbering.
                                                        task.Save(outputPath + global_var.tgz_name + "(" + count + ").msg", Aspose.Email.Outlook.TaskSaveFormat.Msg);
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show("Please select SUBJECT naming format", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                        break;
                                                    }


                                                }

                                                // count and mail_count advance for every Tasks .meta
                                                // file, even one whose metadata held no date and
                                                // produced no file.
                                                count++;

                                                global_var.mail_count = global_var.mail_count + 1;
                                            }

                                        }

                                    }
                                    // j advances once per listed file of any type, .ics included,
                                    // and is never reset in this branch.
                                    j++;

                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            failed = true;
                            MessageBox.Show(global_var.chk_folder[row, (row + 1)] + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    // Cleanup looks only under the output folder of the archive in the last row
                    // processed, because tgz_name holds the last value assigned; each direct
                    // subfolder left empty is deleted.
                    string[] directories = Directory.GetDirectories(global_var.output + global_var.output_name + @"\MSG\" + global_var.tgz_name + @"\");
                    foreach (var dir in directories)
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(dir);
                        FileSystemInfo[] entries = dirInfo.GetFileSystemInfos();
                        if (entries.Length == 0)
                        {
                            // Directory.Delete without the recursive flag removes only an empty
                            // directory, the only kind this loop deletes; this loop is outside the
                            // folder-level try.
                            Directory.Delete(dir);
                        }
                    }
                    // The completion box is shown when the folder loop ends with no folder failed,
                    // including after a stop request or after the item limit was reached.
                    if (!failed)
                        MessageBox.Show("Conversion Done Successfully!" + Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Resets the shared count for the next run and clears the shared frmclose
                    // flag.
                    global_var.mail_count = 0;
                    global_var.frmclose = false;

                }
                else
                {

                    // The EML path mirrors the MSG one with its own counters; file_count numbers
                    // ORIGINAL .eml names and, being declared outside the folder loop, keeps
                    // counting across folders.
                    int i;
                    int nameSuffix = 0;
                    int file_count = 0;
                    // Same row layout as above: [i, i] is the archive path and [i, i + 1] the
                    // folder name. This loop has no per-folder try, so an exception raised outside
                    // the per-message try below leaves msg_eml altogether.
                    for (i = 0; i < global_var.pos; i++)
                    {

                        if (global_var.stop == true)
                        {
                            break;
                        }
                        // As in the MSG path: "user1.tgz" gives "user1".
                        global_var.tgz_name = Path.GetFileNameWithoutExtension(global_var.chk_folder[i, i]);
                        // Trimmed substring test, so any folder name containing Calendar or
                        // Contacts gets no output directory.
                        if (!global_var.chk_folder[i, (i + 1)].Trim().Contains("Calendar") && !global_var.chk_folder[i, (i + 1)].Trim().Contains("Contacts"))
                        {
                            Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EML\" + global_var.tgz_name + @"\" + global_var.chk_folder[i, (i + 1)].Trim());
                        }
                        global_var.tgz_folder_name = global_var.chk_folder[i, (i + 1)];
                        string outputPath = global_var.output + global_var.output_name + @"\EML\" + global_var.tgz_name + @"\" + global_var.chk_folder[i, (i + 1)].Trim() + @"\";
                        global_var.chk_folder_name = global_var.chk_folder[i, i];
                        global_var.total_count = 0;
                        global_var.mail_count = 0;
                        // Calendar and Contacts produce nothing; only the final else converts.
                        if (global_var.chk_folder[i, (i + 1)] == "Calendar")
                        {
                        }
                        else if (global_var.chk_folder[i, (i + 1)] == "Contacts")
                        {
                        }
                        else
                        {
                            Directory.CreateDirectory(temp_path);
                            // Source folder under the staging root; here the folder name is used
                            // untrimmed, while the MSG path trims it.
                            DirectoryInfo eml_zimbra_export = new DirectoryInfo(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[i, (i + 1)] + @"\");
                            Directory.CreateDirectory(temp_path + @"BelvotoZimbraConversion\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[i, (i + 1)].Trim() + @"\");
                            // .eml files come first, then .meta, then .ics; .ics files are counted
                            // in total_count but reach no branch.
                            FileInfo[] files = ((eml_zimbra_export.GetFiles("*.eml")).Union(eml_zimbra_export.GetFiles("*.meta")).Union(eml_zimbra_export.GetFiles("*.ics"))).ToArray();
                            global_var.total_count = (eml_zimbra_export.GetFiles("*.eml")).Union(eml_zimbra_export.GetFiles("*.meta")).Union(eml_zimbra_export.GetFiles("*.ics")).ToArray().Length;
                            string fileName = "";
                            int briefcaseCount = 0;
                            foreach (FileInfo file in files)
                            {
                                // This extra check ends the folder before a file of any type is
                                // touched once stop is set.
                                if (global_var.stop == true)
                                {
                                    break;
                                }
                                if (file.Extension == ".eml")
                                {
                                    if (global_var.stop == true)
                                    {
                                        break;
                                    }
                                    // Limited mode, as in the MSG path: at mail_count 20 the rest
                                    // of the folder is skipped.
                                    if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                    {

                                        if (global_var.mail_count >= 20)
                                        {
                                            break;
                                        }
                                    }
                                    if (global_var.stop == false)
                                    {
                                        // Pauses by pumping Windows messages until pause is
                                        // cleared.
                                        while (global_var.pause)
                                        {
                                            Application.DoEvents();
                                        }

                                        fileName = file.Name;

                                        // Loads the staged .eml; a failure here is outside the
                                        // per-message try.
                                        MailMessage mail = MailMessage.Load(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[i, (i + 1)] + @"\" + fileName);
                                        Aspose.Email.Mail.MailAddress emailfrom = mail.From;
                                        DateTime mailDate = mail.Date;
                                        // Sender fallback, as in the MSG path.
                                        if (emailfrom == null)
                                        {
                                            emailfrom = "example@example.com";
                                        }
                                        // Same character filter as the MSG path: "Re: Q3/Plan?"
                                        // yields "Re Q3Plan".
                                        string subject = mail.Subject;
                                        foreach (char c in subject)
                                        {
                                            if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                sb.Append(c);
                                        }
                                        // Rebuilt message with To, From, bodies, subject and date;
                                        // unlike the MSG path, the subject is assigned without a
                                        // fallback.
                                        Aspose.Email.Mail.MailMessage newMail = new Aspose.Email.Mail.MailMessage();
                                        newMail.To = mail.To;
                                        try
                                        {
                                            newMail.From = mail.From;
                                        }
                                        catch (Exception)
                                        {
                                            newMail.From = "example@example.com";
                                        }
                                        newMail.HtmlBody = mail.HtmlBody;
                                        newMail.Body = mail.Body;
                                        newMail.Subject = mail.Subject;
                                        newMail.Date = mail.Date;
                                        if (global_var.convert_format == "EML")
                                        {


                                            // One try covers every scheme, so a failure in any
                                            // attachment or save skips the rest of that message
                                            // with an error box while the counters below still
                                            // advance.
                                            try
                                            {
                                                if (global_var.email_format == "ORIGINAL")
                                                {

                                                    // ORIGINAL still copies attachments into newMail, but the
                                                    // file written is the loaded message itself; an
                                                    // attachment failure here skips the save.
                                                    foreach (Attachment data in mail.Attachments)
                                                    {
                                                        data.Save(atchpath + AttachmentFileName(data));
                                                        newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                    }

                                                    // Saves the loaded message unchanged under archive
                                                    // name plus number, with no parentheses: archive
                                                    // "user1" and file_count 0 give "user10.eml".
                                                    // file_count continues across folders, so a second
                                                    // folder may start at "user15.eml".
                                                    mail.Save(outputPath + global_var.tgz_name + file_count + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                }

                                                else if (global_var.email_format == "SUBDATE")
                                                {

                                                    // Day-first date with slashes turned into '-', as in
                                                    // the MSG path.
                                                    string dateString = mailDate.ToString("dd/MM/yyyy");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");

                                                    // Attachment loops without their own try pass any
                                                    // failure to the outer catch, so the message is not
                                                    // saved.
                                                    foreach (Attachment data in mail.Attachments)
                                                    {
                                                        data.Save(atchpath + AttachmentFileName(data));
                                                        newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                    }
                                                    // The subject followed by the date, e.g. "Re
                                                    // Q3Plan05-03-2024.eml"; no existence check is made.
                                                    newMail.Save(outputPath + sb.ToString() + dateString + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);

                                                }
                                                else if (global_var.email_format == "SUBJECT")
                                                {
                                                    // Attachment errors here are caught separately, so
                                                    // the message is still saved.
                                                    try
                                                    {
                                                        foreach (Attachment data in mail.Attachments)
                                                        {
                                                            data.Save(atchpath + AttachmentFileName(data));
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                        }
                                                    }
                                                    catch { }
                                                    // Free-name probe: with "Report.eml" and
                                                    // "Report(1).eml" present, the file becomes
                                                    // "Report(2).eml".
                                                    if (File.Exists(outputPath + sb.ToString() + ".eml"))
                                                    {
                                                        nameSuffix = 1;
                                                        while (File.Exists(outputPath + sb.ToString() + "(" + nameSuffix.ToString() + ").eml"))
                                                        {
                                                            nameSuffix++;
                                                        }
                                                        newMail.Save(outputPath + sb.ToString() + "(" + nameSuffix.ToString() + ").eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                    }
                                                    else
                                                    {
                                                        newMail.Save(outputPath + sb.ToString() + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                    }


                                                }
                                                else if (global_var.email_format == "FROM_SUB_DATEy")
                                                {

                                                    // Year-first date, e.g. "2024-03-05".
                                                    string dateString = mailDate.ToString("yyyy/MM/dd");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");

                                                    // This attachment loop is outside the inner try; a
                                                    // failure jumps to the outer catch, and this message
                                                    // is not saved.
                                                    foreach (Attachment data in mail.Attachments)
                                                    {
                                                        data.Save(atchpath + AttachmentFileName(data));
                                                        newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                    }
                                                    try
                                                    {

                                                        // The bare address is the part after '<' with '>'
                                                        // removed; no '<' sends control to the catch.
                                                        string[] senderParts = emailfrom.ToString().Split('<');
                                                        if (File.Exists(outputPath + senderParts[1].Replace(">", "") + sb.ToString() + dateString + ".eml"))
                                                        {
                                                            // Probe for the first free numbered name.
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + senderParts[1].Replace(">", "") + sb.ToString() + dateString + "(" + nameSuffix.ToString() + ").eml"))
                                                            {
                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + senderParts[1].Replace(">", "") + sb.ToString() + dateString + "(" + nameSuffix.ToString() + ").eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                        else
                                                        {
                                                            newMail.Save(outputPath + senderParts[1].Replace(">", "") + sb.ToString() + dateString + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // Unlike the MSG fallback, this one removes only '>'
                                                        // from the full sender text.
                                                        newMail.Save(outputPath + emailfrom.ToString().Replace(">", "") + sb.ToString() + dateString + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                    }

                                                }
                                                else if (global_var.email_format == "DATE_SUB_FROM")
                                                {

                                                    // DATE_SUB_FROM: day-first date, address, then
                                                    // subject, e.g. "05-03-2024addrRe Q3Plan.eml".
                                                    string dateString = mailDate.ToString("dd/MM/yyyy");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");

                                                    foreach (Attachment data in mail.Attachments)
                                                    {
                                                        data.Save(atchpath + AttachmentFileName(data));
                                                        newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                    }
                                                    try
                                                    {

                                                        // Bare address extraction; no '<' sends control to
                                                        // the catch.
                                                        string[] senderParts = emailfrom.ToString().Split('<');
                                                        if (File.Exists(outputPath + dateString + senderParts[1].Replace(">", "") + sb.ToString() + ".eml"))
                                                        {
                                                            // Probe for the first free numbered name.
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + dateString + senderParts[1].Replace(">", "") + sb.ToString() + "(" + nameSuffix.ToString() + ").eml"))
                                                            {
                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + dateString + senderParts[1].Replace(">", "") + sb.ToString() + "(" + nameSuffix.ToString() + ").eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                        else
                                                        {
                                                            newMail.Save(outputPath + dateString + senderParts[1].Replace(">", "") + sb.ToString() + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // The fallback uses the full sender text with only
                                                        // '>' removed.
                                                        newMail.Save(outputPath + dateString + emailfrom.ToString().Replace(">", "") + sb.ToString() + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                    }

                                                }
                                                else if (global_var.email_format == "DATEm_SUB_FROM")
                                                {
                                                    // Month-first date: 5 March 2024 gives "03-05-2024".
                                                    string dateString = mailDate.ToString("MM/dd/yyyy");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");
                                                    // This split runs before the try, but index 1 is
                                                    // only read inside it, so a sender text without '<'
                                                    // is still handled by the catch.
                                                    string[] senderParts = emailfrom.ToString().Split('<');
                                                    foreach (Attachment data in mail.Attachments)
                                                    {
                                                        data.Save(atchpath + AttachmentFileName(data));
                                                        newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                    }
                                                    try
                                                    {

                                                        // The name is date, subject, then address, e.g.
                                                        // "03-05-2024Re Q3Planaddr.eml".
                                                        if (File.Exists(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + ".eml"))
                                                        {
                                                            // Probe for the first free numbered name.
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + "(" + nameSuffix.ToString() + ").eml"))
                                                            {
                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + "(" + nameSuffix.ToString() + ").eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                        else
                                                        {
                                                            newMail.Save(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // The fallback uses the full sender text with only
                                                        // '>' removed.
                                                        newMail.Save(outputPath + dateString + sb.ToString() + emailfrom.ToString().Replace(">", "") + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                    }

                                                }
                                                else if (global_var.email_format == "DATEy_SUB_FROM")
                                                {
                                                    // DATEy_SUB_FROM: year-first date, subject, then
                                                    // address, e.g. "2024-03-05Re Q3Planaddr.eml".
                                                    string dateString = mailDate.ToString("yyyy/MM/dd");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");

                                                    foreach (Attachment data in mail.Attachments)
                                                    {
                                                        data.Save(atchpath + AttachmentFileName(data));
                                                        newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                    }

                                                    try
                                                    {

                                                        // Bare address extraction, as in the other
                                                        // sender-based schemes.
                                                        string[] senderParts = emailfrom.ToString().Split('<');
                                                        if (File.Exists(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + ".eml"))
                                                        {
                                                            // Probe for the first free numbered name.
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + "(" + nameSuffix.ToString() + ").eml"))
                                                            {

                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + "(" + nameSuffix.ToString() + ").eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                        else
                                                        {
                                                            newMail.Save(outputPath + dateString + sb.ToString() + senderParts[1].Replace(">", "") + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // The fallback uses the full sender text with only
                                                        // '>' removed.
                                                        newMail.Save(outputPath + dateString + sb.ToString() + emailfrom.ToString().Replace(">", "") + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                    }
                                                }
                                                else if (global_var.email_format == "DATEy_SUB")
                                                {
                                                    // DATEy_SUB uses the date and subject only, e.g.
                                                    // "2024-03-05Re Q3Plan.eml".
                                                    string dateString = mailDate.ToString("yyyy/MM/dd");
                                                    dateString = dateString.Replace("/", "-").Replace("\\", "-");

                                                    foreach (Attachment data in mail.Attachments)
                                                    {
                                                        data.Save(atchpath + AttachmentFileName(data));
                                                        newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(atchpath + AttachmentFileName(data)));
                                                    }
                                                    try
                                                    {

                                                        if (File.Exists(outputPath + dateString + sb.ToString() + ".eml"))
                                                        {
                                                            // Probe for the first free numbered name.
                                                            nameSuffix = 1;
                                                            while (File.Exists(outputPath + dateString + sb.ToString() + "(" + nameSuffix.ToString() + ").eml"))
                                                            {
                                                                nameSuffix++;
                                                            }

                                                            newMail.Save(outputPath + dateString + sb.ToString() + "(" + nameSuffix.ToString() + ").eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                        else
                                                        {

                                                            newMail.Save(outputPath + dateString + sb.ToString() + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                        // If the try above fails, the plain date-and-subject
                                                        // name is written.
                                                        newMail.Save(outputPath + dateString + sb.ToString() + ".eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                    }


                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                failed = true;
                                                MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            }
                                            // These advance after every .eml, including those
                                            // whose save failed inside the per-message try.
                                            file_count++;
                                            sb.Clear();
                                            global_var.mail_count = global_var.mail_count + 1;
                                        }



                                    }
                                }
                                    else if (file.Extension == ".meta")
                                    {
                                        if (global_var.stop == true)
                                        {
                                            break;
                                        }
                                        // Same limit as for .eml files, sharing mail_count.
                                        if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                        {

                                            if (global_var.mail_count >= 20)
                                            {
                                                break;
                                            }
                                        }
                                        if (global_var.stop == false)
                                        {
                                            while (global_var.pause)
                                            {
                                                Application.DoEvents();
                                            }
                                            // Briefcase items, matched by exact folder name; the
                                            // same JSON keys are read as in the MSG path.
                                            if (global_var.chk_folder[i, (i + 1)] == "Briefcase")
                                            {
                                                fileName = file.Name;
                                                string metaText = File.ReadAllText(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[i, (i + 1)] + @"\" + fileName);
                                                dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(metaText);
                                                string subject = json["subject"];
                                                string date = json["date"];
                                                string sender = json["sender"];
                                                string metadata = json["metadata"];
                                                string path = json["Path"];
                                                string[] pathParts = path.Split('/');
                                                // Only items whose Path mentions Briefcase are
                                                // written.
                                                if (path.Contains("Briefcase"))
                                                {
                                                    Aspose.Email.Mail.MailMessage newMail = new Aspose.Email.Mail.MailMessage();
                                                    // The sender string is used for both To and From.
                                                    newMail.To = sender;
                                                    newMail.From = sender;
                                                    newMail.Subject = subject;
                                                    // Only the SUBJECT scheme is accepted; any other
                                                    // shows a warning and skips the folder's remaining
                                                    // files.
                                                    if (global_var.email_format == "SUBJECT")
                                                    {
                                                        // The Briefcase file lies beside its .meta under the
                                                        // last part of Path ("report.pdf" for
                                                        // "/Briefcase/report.pdf") and is attached from there.
                                                        try
                                                        {
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[i, (i + 1)] + @"\" + pathParts[pathParts.Length - 1]));
                                                        }
                                                        catch { }
                                                        newMail.Save(outputPath + global_var.tgz_name + "(" + briefcaseCount + ").eml", Aspose.Email.Mail.SaveOptions.DefaultEml);
                                                        briefcaseCount++;

                                                    }
                                                    else
                                                    {
                                                        // The break leaves the file loop for this folder
                                                        // only; the next folder is still processed.
                                                        MessageBox.Show("Please select SUBJECT naming format", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                        break;
                                                    }
                                                }

                                            }
                                            else if (global_var.chk_folder[i, (i + 1)] == "Tasks")
                                            {
                                                // Tasks in the EML path are still written as MAPI
                                                // .msg files, into the EML output folder.
                                                fileName = file.Name;
                                                string metaText = File.ReadAllText(temp_path + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[i, (i + 1)] + @"\" + fileName);
                                                dynamic json = JsonConvert.DeserializeObject(metaText);
                                                string metadata = json["metadata"];

                                                // Only metadata containing "VALUE=DATE" produces a
                                                // task file.
                                                if (metadata.Contains("VALUE=DATE"))
                                                {
                                                    string subject = json["subject"];
                                                    Regex myRegex = new Regex("VALUE=DATE");
                                                    int dateCount = 0;
                                                    string[] dates = new string[50];
                                                    // Each occurrence fills the next of the 50 date
                                                    // slots, in order of appearance.
                                                    foreach (Match match in myRegex.Matches(metadata))
                                                    {
                                                        string dateText = metadata.Substring(match.Index);
                                                        string[] dateParts = dateText.Split(':');
                                                        string compactDate = dateParts[1];
                                                        // The first eight characters after ':' are read as
                                                        // year, month and day: "20240305" becomes
                                                        // "2024-03-05".
                                                        string isoDate = compactDate.Substring(0, 4) + "-" + compactDate.Substring(4, 2) + "-" + compactDate.Substring(6, 2);
                                                        dates[dateCount] = isoDate;
                                                        dateCount++;
                                                    }
                                                    string startText = dates[0];
                                                    string dueText = dates[1];
                                                    // Parsed with the current culture; a missing second
                                                    // date is null and converts to DateTime.MinValue.
                                                    DateTime st = Convert.ToDateTime(startText);
                                                    DateTime et = Convert.ToDateTime(dueText);
                                                    MailMessage newMail = new MailMessage();

                                                    newMail.Date = st;
                                                    newMail.Date = et;
                                                    newMail.Subject = subject;
                                                    if (global_var.email_format == "SUBJECT")
                                                    {
                                                        MapiTask task = new MapiTask(subject, "", st, et);
                                                        // Named with j, which counts across folders, e.g.
                                                        // "user1(7).msg"; the MSG path uses the per-folder
                                                        // count instead.
                                                        task.Save(outputPath + global_var.tgz_name + "(" + j + ").msg", Aspose.Email.Outlook.TaskSaveFormat.Msg);
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show("Please select SUBJECT naming format", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                        break;
                                                    }

                                                }

                                                // In the EML path, j advances only here, once per
                                                // Tasks .meta file.
                                                j++;

                                                global_var.mail_count = global_var.mail_count + 1;
                                            }

                                        }

                                    }

                                k++;
                            }

                        }

                    }
                    // Cleanup for the last archive's EML folder: any direct subfolder left empty is
                    // deleted.
                    string[] directories = Directory.GetDirectories(global_var.output + global_var.output_name + @"\EML\" + global_var.tgz_name + @"\");
                    foreach (var dir in directories)
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(dir);
                        FileSystemInfo[] entries = dirInfo.GetFileSystemInfos();
                        if (entries.Length == 0)
                        {

                            Directory.Delete(dir);

                        }
                    }

                    // Shown when no message failed, even after a stop request or after the item
                    // limit was reached.
                    if (!failed)
                        MessageBox.Show("Conversion Done Successfully!" + Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    global_var.mail_count = 0;
                    global_var.frmclose = false;
                }
            }
        }

        /// <summary>
        /// Turns an attachment name into a bare file name for the scratch folder: colons are
        /// removed first, then any directory part is dropped. "C:\docs\a.pdf" becomes
        /// "C\docs\a.pdf" and then "a.pdf"; "12:30 notes.txt" becomes "1230 notes.txt". A null Name
        /// throws.
        /// </summary>
        private static string AttachmentFileName(Attachment data)
        {
            return Path.GetFileName(data.Name.Replace(":", ""));
        }
    }
}
