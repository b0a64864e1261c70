/*
 * Converts each selected exported folder into one MBOX file. For every row of
 * global_var.chk_folder below global_var.pos, it reads the .eml and .meta files that an earlier
 * extraction left under the temp export tree and appends messages through an Aspose
 * MboxrdStorageWriter. Each .eml message is rebuilt as a new MailMessage, saved as a temporary
 * .msg, reloaded as a MapiMessage and interpreted back before writing. Briefcase metadata goes
 * through the same round trip, while task metadata with date values becomes a separate task .msg
 * beside the MBOX. The shared global_var fields carry the selection, output location, licence
 * value, stop and pause flags, and the running counts.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using SharpCompress.Archives.Tar;
using System.Resources;
using Aspose.Email;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Aspose.Email.Mail;
using Aspose.Email.Outlook;
using Aspose.Email.Formats.Mbox;

namespace ZimbraExpoprtnw
{
    partial class Conversion
    {
        public static void mbox_convert()
        {
            // The Aspose licence is applied before any Aspose type below is used; it is separate
            // from global_var.lic, which only limits how many items are converted.
            Aspose.Email.License lis = new Aspose.Email.License();
            lis.SetLicense("Aspose.Email.lic");

            // A stop requested before the call skips everything, including the completion message
            // box and the counter reset at the end.
            if (global_var.stop == false)
            {
                string folder_temp = Path.GetTempPath();
                string attachtemp = Path.GetTempPath() + @"\ZIMBRA_Attachments\";
                Directory.CreateDirectory(attachtemp);
                int j;
                bool failed = false;
                j = 0;
                // Each pass handles one row j of global_var.chk_folder, and the loop stops when j
                // reaches global_var.pos.
                while (j < global_var.pos)
                {
                    // Any exception in a folder is caught at the end of this block, shown in an
                    // error box, and j still advances, so one failing folder ends only that
                    // folder's conversion and the run goes on with the next.
                    try
                    {
                        if (global_var.stop == true)
                            break;
                        // Row j supplies two values: column j holds the archive path, and column
                        // j+1 holds the folder name. The archive name without its extension
                        // becomes tgz_name, which names both the output subfolder and the temp
                        // export subfolder.
                        global_var.tgz_name = Path.GetFileNameWithoutExtension(global_var.chk_folder[j, j]);
                        // Scratch folder for the temporary .msg files used in the MSG round trip
                        // below.
                        Directory.CreateDirectory(folder_temp + @"MBOX");
                        global_var.tgz_folder_name = global_var.chk_folder[j, j + 1];
                        global_var.chk_folder_name = global_var.chk_folder[j, j];
                        Directory.CreateDirectory(folder_temp);
                        // The counts restart for every folder, so the licence limit below applies
                        // per folder rather than per run.
                        global_var.mail_count = 0;
                        global_var.total_count = 0;
                        // Calendar and Contacts folders produce no MBOX output here; only other
                        // folder names reach the writer.
                        if (global_var.chk_folder[j, j + 1] == "Calendar")
                        {
                        }
                        else if (global_var.chk_folder[j, j + 1] == "Contacts")
                        {
                        }
                        else
                        {
                            // The output layout is output + output_name, then \MBOX\, then
                            // tgz_name, then the folder, and inside it a file named after the
                            // folder with a .mbox extension.
                            Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MBOX\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1]);
                            string destination = global_var.output + global_var.output_name + @"\MBOX\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1].Trim() + @"\";
                            // sourceDir is the source folder holding this folder's extracted files. It
                            // is not created here, so if it is missing, GetFiles throws and the
                            // folder-level catch reports and skips this folder.
                            DirectoryInfo sourceDir = new DirectoryInfo(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\");
                            Directory.CreateDirectory(folder_temp + @"BelvotoZimbraConversion\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[j, j + 1].Trim() + @"\");
                            // FileMode.Create truncates an existing MBOX of the same name, so
                            // running a conversion again replaces the file instead of appending to
                            // it.
                            using (Stream stream = new FileStream(destination + global_var.chk_folder[j, j + 1].Trim() + ".mbox", FileMode.Create))
                            {
                                // The writer produces the mboxrd variant of MBOX, and each
                                // WriteMessage call appends one message to the stream.
                                using (MboxStorageWriter writer = new MboxrdStorageWriter(stream, true))
                                {
                                    // Union on FileInfo compares references, so it joins the three
                                    // lists without removing anything. The order is every .eml,
                                    // then every .meta, then every .ics file, and .ics files match
                                    // neither branch below.
                                    FileInfo[] files = sourceDir.GetFiles("*.eml").Union(sourceDir.GetFiles("*.meta")).Union(sourceDir.GetFiles("*.ics")).ToArray();
                                    // total_count includes the .ics files and the items skipped
                                    // below, so it can exceed the number of items actually
                                    // written.
                                    global_var.total_count = sourceDir.GetFiles("*.eml").Union(sourceDir.GetFiles("*.meta")).Union(sourceDir.GetFiles("*.ics")).ToArray().Length;
                                    string fileName = "";
                                    // fileNumber numbers the temporary .msg and task files, keeping file
                                    // names apart when sanitised subjects repeat.
                                    int fileNumber = 0;
                                    int fileCount = 0;
                                    foreach (FileInfo file in files)
                                    {
                                        if (file.Extension == ".eml")
                                        {
                                            // break leaves the whole file loop, so the MBOX is
                                            // closed holding whatever was written so far.
                                            if (global_var.stop == true)
                                                break;

                                            // When global_var.lic holds either limited value
                                            // compared here, this folder's conversion ends once
                                            // mail_count reaches 20; with any other value the
                                            // count never stops the loop.
                                            if ((global_var.lic == "ZGVtbw" || global_var.lic == "Expired") && (global_var.mail_count < 20) == false)
                                                break;

                                            if (global_var.stop == false)
                                            {
                                                // While paused, this loop spins and pumps window
                                                // messages through Application.DoEvents so the form
                                                // keeps responding. A stop pressed during the pause
                                                // does not prevent this file from being converted.
                                                while (global_var.pause)
                                                {
                                                    Application.DoEvents();
                                                }
                                                fileName = file.Name;
                                                // The path is rebuilt from the same parts as sourceDir, so
                                                // it names the same file as file.FullName.
                                                MailMessage loadedMail = MailMessage.Load(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\" + fileName);
                                                StringBuilder sb = new StringBuilder();
                                                // Only ASCII letters, digits, dot, underscore, space
                                                // and hyphen are kept, so the subject can be used in
                                                // a file name. For example, "Re: Q3/Plan?" becomes
                                                // "Re Q3Plan", and with fileNumber = 4 the temp file is Re
                                                // Q3Plan4.msg.
                                                for (int i = 0; i < loadedMail.Subject.Length; i++)
                                                {
                                                    char ch = loadedMail.Subject[i];
                                                    if ((ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || ch == '.' || ch == '_' || ch == ' ' || ch == '-')
                                                    {
                                                        sb.Append(ch);
                                                    }
                                                }

                                                // The new message keeps only the fields copied below
                                                // plus the attachments re-saved from disk.
                                                MailMessage newMail = new MailMessage();
                                                newMail.To = loadedMail.To;
                                                // If assigning the loaded sender throws, a fixed
                                                // placeholder address is used so the message can
                                                // still be saved.
                                                try
                                                {
                                                    newMail.From = loadedMail.From;
                                                }
                                                catch
                                                {
                                                    newMail.From = "example@example.com";
                                                }
                                                newMail.HtmlBody = loadedMail.HtmlBody;
                                                newMail.Body = loadedMail.Body;
                                                newMail.Date = loadedMail.Date;
                                                newMail.Subject = loadedMail.Subject;
                                                // Each attachment is written to disk under its
                                                // sanitised name and re-attached from that file. The
                                                // first failure ends the loop for this message, and
                                                // the message is still saved with the attachments
                                                // added so far.
                                                try
                                                {
                                                    foreach (Attachment attachment in loadedMail.Attachments)
                                                    {
                                                        string attachPath = AttachmentPath(attachtemp, attachment.Name);
                                                        attachment.Save(attachPath);
                                                        newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(attachPath));
                                                    }
                                                }
                                                catch { }
                                                try
                                                {
                                                    // The message is saved as Outlook MSG, reloaded as a
                                                    // MapiMessage and turned back into a MailMessage by
                                                    // the interpretor chosen for its message class, then
                                                    // appended. A failure anywhere in this chain drops
                                                    // only this message and is shown in an error box.
                                                    newMail.Save(folder_temp + @"MBOX\" + sb.ToString() + fileNumber + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsg);
                                                    MapiMessage message = MapiMessage.FromFile(folder_temp + @"MBOX\" + sb.ToString() + fileNumber + ".msg");

                                                    MailMessageInterpretor interpretor = Aspose.Email.Outlook.MailMessageInterpretorFactory.Instance.GetIntepretor(message.MessageClass);
                                                    MailMessage mail = interpretor.Interpret(message);

                                                    writer.WriteMessage(mail);
                                                }
                                                catch (Exception ex)
                                                {
                                                    failed = true;
                                                    MessageBox.Show(fileName + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                }
                                                // fileNumber and mail_count rise even when the save failed,
                                                // so a dropped message still counts toward the
                                                // licence limit.
                                                fileNumber++;
                                                global_var.mail_count++;
                                                sb.Clear();

                                            }
                                        }
                                        else if (file.Extension == ".meta")
                                        {
                                            // .meta files are subject to the same licence limit on
                                            // mail_count as .eml files.
                                            if ((global_var.lic == "ZGVtbw" || global_var.lic == "Expired") && (global_var.mail_count < 20) == false)
                                                break;
                                            StringBuilder sb = new StringBuilder();
                                            if (global_var.stop == true)
                                                break;

                                            if ((global_var.lic == "ZGVtbw" || global_var.lic == "Expired") && (global_var.mail_count < 25) == false)
                                                break;

                                            if (global_var.stop == false)
                                            {
                                                while (global_var.pause)
                                                {
                                                    Application.DoEvents();
                                                }
                                                // Only the Briefcase and Tasks folders use .meta
                                                // files; in any other folder the file is passed over
                                                // without output.
                                                if (global_var.chk_folder[j, j + 1] == "Briefcase")
                                                {
                                                    fileName = file.Name;
                                                    string metaText = File.ReadAllText(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\" + fileName);
                                                    // The metadata file is JSON, and its fields are read
                                                    // by key through dynamic access.
                                                    dynamic json = JsonConvert.DeserializeObject(metaText);
                                                    string subject = json["subject"];
                                                    string date = json["date"];
                                                    string sender = json["sender"];
                                                    string metadata = json["metadata"];
                                                    string path = json["Path"];
                                                    var pathParts = path.Split('/');

                                                    // Only items whose Path contains Briefcase become
                                                    // messages, with the sender as both To and From, the
                                                    // subject copied and the file attached. No date or
                                                    // body is set.
                                                    if (path.Contains("Briefcase"))
                                                    {
                                                        Aspose.Email.Mail.MailMessage newMail = new Aspose.Email.Mail.MailMessage();
                                                        newMail.To = sender;
                                                        newMail.From = sender;
                                                        newMail.Subject = subject;
                                                        // The Briefcase file lies beside its .meta under the
                                                        // last part of Path ("report.pdf" for
                                                        // "/Briefcase/report.pdf") and is attached from there.
                                                        try
                                                        {
                                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\" + pathParts[pathParts.Length - 1]));
                                                        }
                                                        catch { }

                                                        // sb is empty in this branch, so the temp file is
                                                        // named by fileNumber alone, such as 7.msg. Neither fileNumber nor
                                                        // mail_count is raised here, and an exception in
                                                        // this chain reaches only the folder-level catch,
                                                        // which ends this folder and reports it.
                                                        newMail.Save(folder_temp + @"MBOX\" + sb.ToString() + fileNumber + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsg);
                                                        MapiMessage message = MapiMessage.FromFile(folder_temp + @"MBOX\" + sb.ToString() + fileNumber + ".msg");

                                                        MailMessageInterpretor interpretor = Aspose.Email.Outlook.MailMessageInterpretorFactory.Instance.GetIntepretor(message.MessageClass);
                                                        MailMessage mail = interpretor.Interpret(message);

                                                        writer.WriteMessage(mail);
                                                    }
                                                }
                                                else if (global_var.chk_folder[j, j + 1] == "Tasks")
                                                {
                                                    fileName = file.Name;
                                                    string metaText = File.ReadAllText(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\" + fileName);
                                                    dynamic json = JsonConvert.DeserializeObject(metaText);
                                                    string metadata = json["metadata"];
                                                    // Only task metadata containing VALUE=DATE, the
                                                    // iCalendar marker for date-only values, becomes a
                                                    // task file; every other task entry only advances fileNumber.
                                                    if (metadata.Contains("VALUE=DATE"))
                                                    {
                                                        string subject = json["subject"];

                                                        Regex regex = new Regex("VALUE=DATE");
                                                        int dateCount = 0;
                                                        string[] dates = new string[50];
                                                        foreach (Match match in regex.Matches(metadata))
                                                        {
                                                            string dateText = metadata.Substring(match.Index);
                                                            // The date is read from the text after the first
                                                            // colon of each extracted part. Its first eight
                                                            // characters, in yyyyMMdd form, are reshaped to
                                                            // yyyy-MM-dd so that Convert.ToDateTime can parse
                                                            // them.
                                                            string[] dateParts = dateText.Split(':');
                                                            string compactDate = dateParts[1];
                                                            string isoDate = compactDate.Substring(0, 4) + "-" + compactDate.Substring(4, 2) + "-" + compactDate.Substring(6, 2);
                                                            dates[dateCount] = isoDate;

                                                            dateCount++;
                                                        }
                                                        // The first two matches are used as the start date
                                                        // and the due date of the task.
                                                        string startText = dates[0];
                                                        string dueText = dates[1];

                                                        DateTime startDate = Convert.ToDateTime(startText);
                                                        DateTime dueDate = Convert.ToDateTime(dueText);
                                                        MailMessage newMail = new MailMessage();

                                                        newMail.Date = startDate;
                                                        newMail.Date = dueDate;
                                                        newMail.Subject = subject;
                                                        // The task is written as its own .msg file in the
                                                        // destination folder, not into the MBOX, and is
                                                        // named tgz_name followed by fileNumber in brackets. For
                                                        // example, acct(3).msg when tgz_name is acct and fileNumber
                                                        // is 3. It counts toward the licence limit.
                                                        MapiTask task = new MapiTask(subject, "", startDate, dueDate);
                                                        task.Save(destination + global_var.tgz_name + "(" + fileNumber + ").msg", TaskSaveFormat.Msg);
                                                        global_var.mail_count++;
                                                    }
                                                    fileNumber++;
                                                }
                                            }
                                        }
                                        fileCount++;

                                    }
                                }
                                stream.Flush();
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        MessageBox.Show(global_var.chk_folder[j, j + 1] + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // j advances after the catch, so a folder that threw is left partly written
                    // and the next folder still runs.
                    j++;

                }
                // This message appears after the loop when it ended normally or was stopped, but
                // not when a folder or a message failed.
                if (!failed)
                    MessageBox.Show("Conversion Done Successfully!" + Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // The counters and frmclose are reset only on this path; a stop before the loop
                // leaves them unchanged.
                global_var.mail_count = 0;
                global_var.total_count = 0;
                global_var.frmclose = false;
            }
        }

        /// <summary>
        /// Builds the save path for an attachment inside folder. The name is appended directly, so
        /// folder must end with a separator.
        /// </summary>
        private static string AttachmentPath(string folder, string name)
        {
            // Colons are removed first and Path.GetFileName then keeps only the last segment, so
            // "..\x:y.pdf" becomes "..\xy.pdf" and then "xy.pdf".
            string fileName = Path.GetFileName(name.Replace(":", ""));
            // An empty result or a bare dot name throws ArgumentException. In the callers, that
            // ends the attachment loop for the current message.
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                throw new ArgumentException("Invalid attachment name.", "name");
            return folder + fileName;
        }
    }
}
