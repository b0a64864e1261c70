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
                DirectoryInfo att = Directory.CreateDirectory(attachtemp);
                int j;
                int count1 = 0;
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
                        DirectoryInfo di = Directory.CreateDirectory(folder_temp + @"MBOX");
                        global_var.tgz_folder_name = global_var.chk_folder[j, j + 1];
                        global_var.chk_folder_name = global_var.chk_folder[j, j];
                        string temp = Path.GetTempPath() + "MBOX_Attachments";
                        DirectoryInfo dir2 = Directory.CreateDirectory(folder_temp);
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
                            DirectoryInfo dir3 = Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MBOX\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1]);
                            string destination = global_var.output + global_var.output_name + @"\MBOX\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1].Trim() + @"\";
                            // dub is the source folder holding this folder's extracted files. It
                            // is not created here, so if it is missing, GetFiles throws and the
                            // folder-level catch reports and skips this folder.
                            DirectoryInfo dub = new DirectoryInfo(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\");
                            DirectoryInfo cub = Directory.CreateDirectory(folder_temp + @"BelvotoZimbraConversion\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[j, j + 1].Trim() + @"\");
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
                                    FileInfo[] files = dub.GetFiles("*.eml").Union(dub.GetFiles("*.meta")).Union(dub.GetFiles("*.ics")).ToArray();
                                    // total_count includes the .ics files and the items skipped
                                    // below, so it can exceed the number of items actually
                                    // written.
                                    global_var.total_count = dub.GetFiles("*.eml").Union(dub.GetFiles("*.meta")).Union(dub.GetFiles("*.ics")).ToArray().Length;
                                    string st = "";
                                    // r numbers the temporary .msg and task files, keeping file
                                    // names apart when sanitised subjects repeat.
                                    int r = 0;
                                    int cnt2 = 0;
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
                                                st = file.Name;
                                                // The path is rebuilt from the same parts as dub, so
                                                // it names the same file as file.FullName.
                                                MailMessage msgg = MailMessage.Load(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\" + st);
                                                MailAddressCollection address = msgg.To;
                                                MailAddress from = msgg.From;
                                                string HB = msgg.HtmlBody;
                                                string B = msgg.Body;
                                                string subject = msgg.Subject;
                                                DateTime dt = msgg.Date;
                                                StringBuilder sb = new StringBuilder();
                                                // Only ASCII letters, digits, dot, underscore, space
                                                // and hyphen are kept, so the subject can be used in
                                                // a file name. For example, "Re: Q3/Plan?" becomes
                                                // "Re Q3Plan", and with r = 4 the temp file is Re
                                                // Q3Plan4.msg.
                                                for (int i = 0; i < msgg.Subject.Length; i++)
                                                {
                                                    char ch = msgg.Subject[i];
                                                    if ((ch >= '0' && ch <= '9') || (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || ch == '.' || ch == '_' || ch == ' ' || ch == '-')
                                                    {
                                                        sb.Append(ch);
                                                    }
                                                }

                                                // The new message keeps only the fields copied below
                                                // plus the attachments re-saved from disk.
                                                MailMessage test = new MailMessage();
                                                test.To = msgg.To;
                                                // If assigning the loaded sender throws, a fixed
                                                // placeholder address is used so the message can
                                                // still be saved.
                                                try
                                                {
                                                    test.From = msgg.From;
                                                }
                                                catch
                                                {
                                                    test.From = "example@example.com";
                                                }
                                                test.HtmlBody = msgg.HtmlBody;
                                                test.Body = msgg.Body;
                                                test.Date = msgg.Date;
                                                test.Subject = msgg.Subject;
                                                // Each attachment is written to disk under its
                                                // sanitised name and re-attached from that file. The
                                                // first failure ends the loop for this message, and
                                                // the message is still saved with the attachments
                                                // added so far.
                                                try
                                                {
                                                    foreach (Attachment attachment in msgg.Attachments)
                                                    {
                                                        string attachPath = AttachmentPath(attachtemp, attachment.Name);
                                                        attachment.Save(attachPath);
                                                        test.Attachments.Add(new Aspose.Email.Mail.Attachment(attachPath));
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
                                                    test.Save(folder_temp + @"MBOX\" + sb.ToString() + r + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsg);
                                                    MapiMessage message = MapiMessage.FromFile(folder_temp + @"MBOX\" + sb.ToString() + r + ".msg");

                                                    MailMessageInterpretor interpretor = Aspose.Email.Outlook.MailMessageInterpretorFactory.Instance.GetIntepretor(message.MessageClass);
                                                    MailMessage mail = interpretor.Interpret(message);

                                                    writer.WriteMessage(mail);
                                                }
                                                catch (Exception ex)
                                                {
                                                    failed = true;
                                                    MessageBox.Show(st + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                }
                                                // r and mail_count rise even when the save failed,
                                                // so a dropped message still counts toward the
                                                // licence limit.
                                                r++;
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
                                                    st = file.Name;
                                                    string jsonn = File.ReadAllText(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\" + st);
                                                    // The metadata file is JSON, and its fields are read
                                                    // by key through dynamic access.
                                                    dynamic results = JsonConvert.DeserializeObject(jsonn);
                                                    string subject = results["subject"];
                                                    string date = results["date"];
                                                    string sender = results["sender"];
                                                    string meta = results["metadata"];
                                                    string path = results["Path"];
                                                    var division = path.Split('/');

                                                    // Only items whose Path contains Briefcase become
                                                    // messages, with the sender as both To and From, the
                                                    // subject copied and the file attached. No date or
                                                    // body is set.
                                                    if (path.Contains("Briefcase"))
                                                    {
                                                        Aspose.Email.Mail.MailMessage message1 = new Aspose.Email.Mail.MailMessage();
                                                        message1.To = sender;
                                                        message1.From = sender;
                                                        message1.Subject = subject;
                                                        // The Briefcase file lies beside its .meta under the
                                                        // last part of Path ("report.pdf" for
                                                        // "/Briefcase/report.pdf") and is attached from there.
                                                        try
                                                        {
                                                            message1.Attachments.Add(new Aspose.Email.Mail.Attachment(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\" + division[division.Length - 1]));
                                                        }
                                                        catch { }

                                                        // sb is empty in this branch, so the temp file is
                                                        // named by r alone, such as 7.msg. Neither r nor
                                                        // mail_count is raised here, and an exception in
                                                        // this chain reaches only the folder-level catch,
                                                        // which ends this folder and reports it.
                                                        message1.Save(folder_temp + @"MBOX\" + sb.ToString() + r + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsg);
                                                        MapiMessage message = MapiMessage.FromFile(folder_temp + @"MBOX\" + sb.ToString() + r + ".msg");

                                                        MailMessageInterpretor interpretor = Aspose.Email.Outlook.MailMessageInterpretorFactory.Instance.GetIntepretor(message.MessageClass);
                                                        MailMessage mail = interpretor.Interpret(message);

                                                        writer.WriteMessage(mail);
                                                    }
                                                }
                                                else if (global_var.chk_folder[j, j + 1] == "Tasks")
                                                {
                                                    st = file.Name;
                                                    string jsonn = File.ReadAllText(folder_temp + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[j, j + 1] + @"\" + st);
                                                    dynamic results = JsonConvert.DeserializeObject(jsonn);
                                                    string meta = results["metadata"];
                                                    // Only task metadata containing VALUE=DATE, the
                                                    // iCalendar marker for date-only values, becomes a
                                                    // task file; every other task entry only advances r.
                                                    if (meta.Contains("VALUE=DATE"))
                                                    {
                                                        string subject = results["subject"];

                                                        Regex regex = new Regex("VALUE=DATE");
                                                        int match1 = 0;
                                                        string[] tt = new string[50];
                                                        foreach (Match match in regex.Matches(meta))
                                                        {
                                                            string part = meta.Substring(match.Index);
                                                            // The date is read from the text after the first
                                                            // colon of each extracted part. Its first eight
                                                            // characters, in yyyyMMdd form, are reshaped to
                                                            // yyyy-MM-dd so that Convert.ToDateTime can parse
                                                            // them.
                                                            string[] word = part.Split(':');
                                                            string words = word[1];
                                                            string words1 = words.Substring(0, 4) + "-" + words.Substring(4, 2) + "-" + words.Substring(6, 2);
                                                            tt[match1] = words1;

                                                            match1++;
                                                        }
                                                        // The first two matches are used as the start date
                                                        // and the due date of the task.
                                                        string dt1 = tt[0];
                                                        string dt2 = tt[1];

                                                        DateTime sta_dt = Convert.ToDateTime(dt1);
                                                        DateTime end_dt = Convert.ToDateTime(dt2);
                                                        MailMessage message1 = new MailMessage();

                                                        message1.Date = sta_dt;
                                                        message1.Date = end_dt;
                                                        message1.Subject = subject;
                                                        // The task is written as its own .msg file in the
                                                        // destination folder, not into the MBOX, and is
                                                        // named tgz_name followed by r in brackets. For
                                                        // example, acct(3).msg when tgz_name is acct and r
                                                        // is 3. It counts toward the licence limit.
                                                        MapiTask mt = new MapiTask(subject, "", sta_dt, end_dt);
                                                        mt.Save(destination + global_var.tgz_name + "(" + r + ").msg", TaskSaveFormat.Msg);
                                                        global_var.mail_count++;
                                                    }
                                                    r++;
                                                }
                                            }
                                        }
                                        cnt2++;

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
