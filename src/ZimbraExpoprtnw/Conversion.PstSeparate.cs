/*
 * Turns the archive folders listed in global_var.chk_folder into PST files, reading each folder's
 * extracted .eml, .meta and .ics files from a fixed tree under the temp path. Mail is loaded with
 * Aspose.Email, copied into a fresh MailMessage, written as a Unicode .msg in a temp working
 * folder, then read back and added to the PST. .meta files are parsed as JSON and their "metadata"
 * text is cut apart to build briefcase messages, tasks, contacts or calendar entries; .ics files
 * become calendar items. All coordination goes through the static global_var fields: stop and
 * pause flags polled between items, a licence value that caps items per folder, a split size that
 * rolls output into numbered PSTs, and per-folder counters.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using SharpCompress.Common;
using SharpCompress.Readers;
using System.Runtime;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using Aspose.Email.Mail;
using Aspose.Email.Outlook.Pst;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Aspose.Email.Outlook;
using System.Windows.Forms;
using System.Globalization;

namespace ZimbraExpoprtnw
{
    partial class Conversion
    {
        
        /// <summary>
        /// Runs the whole conversion on the calling thread; pausing is honoured only because the
        /// wait loops pump Windows messages, so the form stays responsive without a worker thread.
        /// </summary>
        public static void separate_pst()
        {
            // The licence is applied before any PersonalStorage or MailMessage is created, so
            // every Aspose object below runs under it; the file is looked up by relative name in
            // the process's working directory.
            Aspose.Email.License mylic = new Aspose.Email.License();
            mylic.SetLicense("Aspose.Email.lic");
            // When stop is already set on entry nothing is created, no message box appears and no
            // counters are reset.
            if (!global_var.stop)
            {
                // Holds the file-name-safe form of the current subject; it lives across all
                // folders and is cleared only after an item is stored.
                StringBuilder subjectName = new StringBuilder();

                // Any leftover test.pst in the temp folder is removed so that
                // PersonalStorage.Create on the next line starts from an empty file.
                if (System.IO.File.Exists(System.IO.Path.GetTempPath() + "test" + ".pst")) ////to delete test.pst file 
                {
                    System.IO.File.Delete(System.IO.Path.GetTempPath() + "test" + ".pst");
                }
                PersonalStorage pst = PersonalStorage.Create(System.IO.Path.GetTempPath() + "test" + ".pst", FileFormatVersion.Unicode);
                int row = 0;
                string tempPath = System.IO.Path.GetTempPath();
                // Clearing tgz_path makes the first row's archive path count as new, which forces
                // a PST to be opened for it.
                global_var.tgz_path = "";
                string file_size = "";
                // Set when a folder or a message could not be converted, so the success message is
                // shown only after a run in which everything went through.
                bool failed = false;
                // Split counters for mail and for .meta items; they run across the whole method,
                // and both branches number a split-off PST from splitCount, so each gets a new "(n)".
                int splitCount = 0, metaSplitCount = 0;
                FolderInfo myfolder = null;
                // Working folder for the intermediate .msg files; it is (re)created at the start
                // of every row, so it exists before any save.
                string msgTempDir = System.IO.Path.GetTempPath() + @"BelvoTo-PST\";
                // Attachments are written to this folder and then re-read from disk, so the
                // attachment loop below depends on it being writable.
                string attachmentDir = System.IO.Path.GetTempPath() + @"\ZIMBRA_Attachments\";
               
                // Each row reads the archive path from chk_folder[row, row] and the folder name from
                // chk_folder[row, row + 1], both on and beside the diagonal; for example, row 2 uses
                // chk_folder[2, 2] and chk_folder[2, 3].
                for (row = 0; row < global_var.pos; row++)
                {
                 
                    // Any exception not caught further in ends processing of the current folder
                    // with an error message, and the loop moves on to the next row.
                    try
                    {
                        // Cancelling stops before the next folder starts; the PST already open
                        // stays open until the dispose after the loop.
                        if (global_var.stop) break; //if user cancel the conversion it comes out of loop

                        System.IO.Directory.CreateDirectory(msgTempDir);
                        System.IO.Directory.CreateDirectory(attachmentDir);
                        System.IO.Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PST\");
                        // These shared fields describe the folder in progress; mail_count and
                        // total_count are reset here, so the trial cap and the counts are per
                        // folder, not per run.
                        global_var.chk_folder_name = global_var.chk_folder[row, row];
                        global_var.tgz_folder_name = global_var.chk_folder[row, row + 1];
                        global_var.mail_count = 0;
                        global_var.total_count = 0;
                        global_var.tgz_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[row, row]);

                        // A new PST is opened only when the archive path changes, so consecutive
                        // rows from the same archive share one PST and get one subfolder each;
                        // rows must therefore be grouped by archive to avoid a second Create for
                        // the same file name.
                        if (global_var.tgz_path != global_var.chk_folder[row, row])
                        {
                            pst.Dispose();
                            pst = PersonalStorage.Create(global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + ".pst", FileFormatVersion.Unicode);
                            // pst_path follows whichever PST is currently being written, because
                            // the split checks measure this file's size on disk.
                            global_var.pst_path = global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + ".pst";
                        }
                        global_var.tgz_path = global_var.chk_folder[row, row];
                        // Every folder first gets a plain root subfolder named after the source
                        // folder; the special kinds below also get a predefined folder.
                        pst.RootFolder.AddSubFolder(global_var.chk_folder[row, row + 1]);
                        if (global_var.chk_folder[row, row + 1] == "Tasks")
                        {
                            // The name test is exact for Tasks but a substring test for Calendar
                            // and Contacts, so a folder named, for example, Work Contacts also
                            // creates the predefined Contacts folder.
                            myfolder = pst.CreatePredefinedFolder("Tasks", StandardIpmFolder.Tasks);
                        }
                        if (global_var.chk_folder[row, row + 1].Contains("Calendar"))
                        {
                            // The predefined calendar folder is named Calendars, and the calendar
                            // and .ics branches later add to it by that exact name.
                            myfolder = pst.CreatePredefinedFolder("Calendars", StandardIpmFolder.Appointments);
                        }
                        if (global_var.chk_folder[row, row + 1].Contains("Contacts"))
                        {
                            myfolder = pst.CreatePredefinedFolder("Contacts", StandardIpmFolder.Contacts);
                        }
                        // Whatever the predefined branches assigned, myfolder ends up as the
                        // subfolder named after the source folder, so mail, briefcase items and
                        // tasks go there; contacts and calendar items later switch to the
                        // predefined folders by name.
                        myfolder = pst.RootFolder.GetSubFolder(global_var.chk_folder[row, row + 1]);
                      
                        //////////////////////////  Html conversion //////////////////
                        Directory.CreateDirectory(tempPath + "BelvotoZimbraExportHTML\\");
                        // Source files for this folder are expected under the temp export tree at
                        // archive name \ folder name \, already extracted before this method runs.
                        DirectoryInfo folderpath = new DirectoryInfo(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row,row+1] + @"\");
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(tempPath + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + @"\"+ global_var.chk_folder[row,row+1] + @"\"));

                        // The three Union steps list all .eml files first, then .meta, then .ics,
                        // so mail in a folder is always processed before its metadata and
                        // appointments.
                        var filesall = folderpath.GetFiles("*.eml").Union(folderpath.GetFiles("*.meta")).Union(folderpath.GetFiles("*.ics")).ToArray();
                        // total_count holds the number of files found for this folder, computed by
                        // a second directory scan that uses the same filters.
                        global_var.total_count = folderpath.GetFiles("*.eml").Union(folderpath.GetFiles("*.meta")).Union(folderpath.GetFiles("*.ics")).ToArray().Length;
                        string fileName="";
                        foreach (System.IO.FileInfo file in filesall)
                        {
                            // Branch selection uses the exact extension text; each kind has its
                            // own stop, pause and trial handling.
                            if(file.Extension == ".eml")
                            {
                                // break leaves only the file loop; the check at the top of the
                                // folder loop then ends the run.
                                if (global_var.stop) break;
                                // When the licence value equals the demo marker or "Expired", at
                                // most 20 mail messages are stored per folder; because mail comes
                                // first in filesall, the cap ends that folder's whole file loop,
                                // including its .meta and .ics files.
                                if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                {
                                    if (global_var.mail_count >= 20) break;
                                }

                                if (!global_var.stop)
                                {
                                    // While paused this spins on Application.DoEvents so that
                                    // button clicks can clear pause or set stop; the thread stays
                                    // busy for the whole pause.
                                    while (global_var.pause)
                                    {
                                        Application.DoEvents();

                                    }
                                    try
                                    {
                                        fileName = file.Name;

                                        var msg = Aspose.Email.Mail.MailMessage.Load(tempPath + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[row,row+1]+ "\\"  + fileName);
                                        // Keeps only ASCII letters, digits, '.', '_', space and
                                        // '-' so the subject can be used as a file name; for
                                        // example, "Re: Q3/Budget?" becomes "Re Q3Budget" and an
                                        // empty subject leaves subjectName empty.
                                        foreach (char c in msg.Subject)
                                        {
                                            if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                            {
                                                subjectName.Append(c);
                                            }
                                        }
                                    
                                        #region Original
                                        // A new MailMessage receives only recipients, sender, both
                                        // bodies, subject, date and re-saved attachments, so other
                                        // headers of the loaded message do not reach the PST.
                                        MailMessage newMail = new MailMessage();
                                        newMail.To = msg.To;
                                        try
                                        {
                                            // If assigning the sender throws, a fixed placeholder
                                            // address is used so the message can still be saved.
                                            newMail.From = msg.From;
                                        }
                                        catch { newMail.From = "example@example.com"; }
                                        newMail.HtmlBody = msg.HtmlBody;
                                        newMail.Body = msg.Body;

                                        try
                                        {
                                            // If assigning the subject throws, the literal
                                            // No_Subject is stored instead.
                                            newMail.Subject = msg.Subject;
                                        }
                                        catch { newMail.Subject = "No_Subject"; }
                                        newMail.Date = msg.Date;
                                   
                                        #endregion

                                        #region add_msgs_in_pst
                                        // Splitting is active only when split_size is non-empty,
                                        // for example "500 MB" or "2 GB"; the check runs before
                                        // each message is added, so a PST can grow past the limit
                                        // by up to one message.
                                        if (global_var.split_size != "")
                                        {
                                            FileInfo pstFile = new FileInfo(global_var.pst_path);
                                            if (global_var.split_size.Contains("MB"))
                                            {
                                                // Bytes are turned into the unit named in
                                                // split_size: 524,288,000 bytes / 1,048,576 gives
                                                // 500.00, formatted as "500.00 MB".
                                                file_size = ((Convert.ToDouble(pstFile.Length)) / 1048576).ToString(".00") + " MB";
                                            }
                                            else if (global_var.split_size.Contains("GB"))
                                            {
                                                file_size = ((Convert.ToDouble(pstFile.Length)) / 1073741824).ToString(".00") + " GB";
                                            }
                                            // The unit suffixes are removed from both sides and
                                            // the numbers are compared; with a limit of "500 MB"
                                            // the size "500.00 MB" gives 500.00 >= 500, which
                                            // triggers a new PST. Both the format and the parse
                                            // use the current culture, so decimal separators
                                            // match.
                                            if (Convert.ToDouble((file_size.Replace(" MB", "")).Replace(" GB", "")) >= Convert.ToDouble((global_var.split_size.Replace(" MB", "")).Replace(" GB", "")))
                                            {
                                                // The full PST is disposed before its successor is
                                                // created, which closes the file before writing
                                                // moves on.
                                                pst.Dispose();

                                                splitCount++;
                                                // The successor is named from the archive name plus
                                                // the counter in parentheses, such as user1(1).pst,
                                                // and receives only the current folder's subfolder.
                                                pst = PersonalStorage.Create(global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + "(" + splitCount + ")" + ".pst", FileFormatVersion.Unicode);
                                                pst.RootFolder.AddSubFolder(global_var.chk_folder[row,row+1]);
                                                myfolder = pst.RootFolder.GetSubFolder(global_var.chk_folder[row,row+1]);
                                                // pst_path now points at the new file, so the next
                                                // size check measures it instead of the full one.
                                                global_var.pst_path = global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + "(" + splitCount + ")" + ".pst";

                                            }

                                        }
                                        try
                                        {
                                            // Each attachment is written to disk and then
                                            // re-attached from that file; an exception from any of
                                            // them drops the remaining attachments of this
                                            // message, but the message itself is still saved.
                                            foreach (var attach in (Collection<Aspose.Email.Mail.Attachment>)msg.Attachments)
                                            {

                                                // Colons are removed and GetFileName keeps only the
                                                // last path part, so a name carrying directory parts
                                                // cannot write outside the attachment folder; empty,
                                                // "." and ".." names are skipped.
                                                string attachName = System.IO.Path.GetFileName(attach.Name.Replace(":", ""));
                                                if (string.IsNullOrEmpty(attachName) || attachName == "." || attachName == "..")
                                                {
                                                    continue;
                                                }
                                                // Attachments with the same name overwrite each
                                                // other on disk; each is read back right after it is
                                                // saved.
                                                attach.Save(attachmentDir + attachName);
                                                newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(attachmentDir + attachName));
                                            }
                                        }
                                        catch
                                        {

                                        }

                                        // The message goes through a Unicode MSG file named from
                                        // the cleaned subject plus the split counter; messages
                                        // with the same subject reuse the same path, which works
                                        // because each file is read back at once by
                                        // MapiMessage.FromFile.
                                        newMail.Save(msgTempDir + subjectName.ToString() + splitCount + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                        myfolder.AddMessage(MapiMessage.FromFile(msgTempDir + subjectName.ToString() + splitCount + ".msg"));
                                    
                                        // The count rises only after the message is in the PST, so
                                        // failed messages do not use up the trial allowance.
                                        global_var.mail_count = global_var.mail_count + 1;
                                        subjectName.Clear();
                                        #endregion
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed message is reported, and its subject stem is
                                        // cleared so it does not reach the next file name.
                                        subjectName.Clear();
                                        failed = true;
                                        MessageBox.Show(file.Name + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }

                            }
                            #region metadata for "meta" file extension
                            else if (file.Extension == ".meta")
                            {
                                if (global_var.stop) break;
                                if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                {
                                    // Demo or expired licences allow up to 25 .meta items per
                                    // folder, counted on the same mail_count as mail, so mail
                                    // already stored in the folder counts toward this cap.
                                    if (global_var.mail_count >= 25) break;
                                }

                                if (!global_var.stop)
                                {
                                    while (global_var.pause)
                                    {
                                        Application.DoEvents();

                                    }
                                    #region briefcase
                                    // The exact folder name picks the briefcase path; otherwise
                                    // the later branches are tried in order Tasks, Contacts and
                                    // then calendars, so a folder name matching more than one
                                    // takes the first.
                                    if (global_var.chk_folder[row,row+1] == "Briefcase")
                                    {
                                        fileName = file.Name;
                                        string metaText = File.ReadAllText(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row,row+1] + @"\" + fileName);
                                        // The .meta file is JSON; fields are read by key from the
                                        // dynamic object, and a missing key leaves the string
                                        // null.
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        string subject = json["subject"];
                                        string date = json["date"];
                                        string sender = json["sender"];
                                        string metadata = json["metadata"];
                                        string path = json["Path"];
                                        string[] pathParts = path.Split('/');
                                        // Only entries whose Path value contains Briefcase produce
                                        // an item; when Path is missing, the Split above fails
                                        // first and the outer catch ends the folder.
                                        if (path.Contains("Briefcase"))
                                        {
                                            var newMail = new MailMessage();
                                            // The sender text is used as both recipient and
                                            // sender, so it must parse as an address or the cast
                                            // throws. The Briefcase file lies beside its .meta under
                                            // the last part of Path ("report.pdf" for
                                            // "/Briefcase/report.pdf") and is attached from there.
                                            newMail.To = (MailAddressCollection)sender;
                                            newMail.From = (MailAddress)sender;
                                            newMail.Subject = subject;
                                            try
                                            {
                                                newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row,row+1] + @"\" + pathParts[pathParts.Length - 1]));
                                            }
                                            catch { }
                                            // Same size-based rollover as for mail, taking the
                                            // next "(n)" suffix from the same counter.
                                            if (global_var.split_size != "")
                                            {
                                                FileInfo pstFile = new FileInfo(global_var.pst_path);
                                                if (global_var.split_size.Contains("MB"))
                                                {
                                                    file_size = ((Convert.ToDouble(pstFile.Length)) / 1048576).ToString(".00") + " MB";
                                                }
                                                else if (global_var.split_size.Contains("GB"))
                                                {
                                                    file_size = ((Convert.ToDouble(pstFile.Length)) / 1073741824).ToString(".00") + " GB";
                                                }
                                                if ((Convert.ToDouble((file_size.Replace(" MB", "")).Replace(" GB", "")) >= Convert.ToDouble((global_var.split_size.Replace(" MB", "")).Replace(" GB", ""))))
                                                {
                                                    pst.Dispose();
                                                    metaSplitCount = ++splitCount;

                                                    pst = PersonalStorage.Create(global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + "(" + metaSplitCount + ")" + ".pst", FileFormatVersion.Unicode);
                                                    pst.RootFolder.AddSubFolder(global_var.chk_folder[row,row+1]);
                                                    myfolder = pst.RootFolder.GetSubFolder(global_var.chk_folder[row,row+1]);
                                                    global_var.pst_path = global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + "(" + metaSplitCount + ")" + ".pst";
                                                }
                                            }

                                            // The .msg name is whatever subjectName holds, normally
                                            // empty after the last mail was stored, plus the
                                            // counter, such as 0.msg.
                                            newMail.Save(msgTempDir + subjectName.ToString() + metaSplitCount + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                            myfolder.AddMessage(MapiMessage.FromFile(msgTempDir + subjectName.ToString() + metaSplitCount + ".msg"));
                                            global_var.mail_count = global_var.mail_count + 1;
                                            subjectName.Clear();


                                        }
                                    }
                                    #endregion
                                    #region task
                                    // moving .meta file tasks to pst
                                    else if (global_var.chk_folder[row,row+1].Contains("Tasks"))
                                    {
                                        fileName = file.Name;
                                        string metaText = File.ReadAllText(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row,row+1]+ @"\" + fileName);
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        // Task dates come from the raw metadata text, not from
                                        // separate JSON fields; entries without VALUE=DATE are
                                        // counted but produce no task.
                                        string metadata = json["metadata"];
                                        if (metadata.Contains("VALUE=DATE"))
                                        {
                                            string subject = json["subject"];
                                            Regex regex = new Regex(@"VALUE=DATE");
                                            int dateCount = 0;
                                            string[] dates = new string[50];
                                            foreach (Match match in regex.Matches(metadata))
                                            {
                                                // Each cut starts at a VALUE=DATE match and runs to
                                                // the end; the text after the first ':' in that cut
                                                // must begin with an eight-digit date.
                                                string dateText = metadata.Substring(match.Index);

                                                string[] dateParts = dateText.Split(':');

                                                string compactDate = dateParts[1];

                                                // Eight digits such as 20240115 are rearranged to
                                                // 2024-01-15, which Convert.ToDateTime then parses
                                                // with the current culture.
                                                string isoDate = compactDate.Substring(0, 4) + "-" + compactDate.Substring(4, 2) + "-" + compactDate.Substring(6, 2);
                                                dates[dateCount] = isoDate;
                                                dateCount++;
                                            }
                                            // The first date found is the start and the second is
                                            // the due date; if there is only one, dates[1] stays
                                            // null and Convert.ToDateTime returns
                                            // DateTime.MinValue for it.
                                            string startText = dates[0];
                                            string dueText = dates[1];
                                            DateTime startDate = Convert.ToDateTime(startText);
                                            DateTime dueDate = Convert.ToDateTime(dueText);
                                            MailMessage msg_task = new MailMessage();
                                            msg_task.Date = startDate;
                                            msg_task.Date = dueDate;
                                            msg_task.Subject = subject;
                                            // This file is written to the temp folder under the
                                            // archive name and counter; the task save below uses
                                            // the same path and replaces it.
                                            msg_task.Save(tempPath+global_var.tgz_name + "(" + metaSplitCount + ")" + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);

                                            // The task gets the subject, an empty body and the two
                                            // parsed dates, and is marked assigned and personal
                                            // with the current time as its last update before
                                            // being added to the folder's own subfolder.
                                            MapiTask myTask = new MapiTask(subject, "", startDate, dueDate);
                                            myTask.History = MapiTaskHistory.Assigned;
                                            myTask.LastUpdate = DateTime.Now;
                                            myTask.Sensitivity = MapiSensitivity.Personal;
                                            myTask.Save(tempPath + global_var.tgz_name + "(" + metaSplitCount + ")" + ".msg", TaskSaveFormat.Msg);
    
                                            myfolder.AddMapiMessageItem(myTask);
                                        }

                                        // The counter and mail_count rise for every .meta file in
                                        // a task folder, whether or not a task was created.
                                        metaSplitCount++;
                                        global_var.mail_count = global_var.mail_count + 1;
                                    #endregion
                                    }
                                    #region contacts
                                    // moving .meta file contact to pst for Contacts 
                                    else if (global_var.chk_folder[row,row+1].Contains("Contacts"))
                                    {
                                        fileName = file.Name;
                                        string metaText = File.ReadAllText(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[row, row + 1] + @"\" + fileName);
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        // Contact fields are cut out of the raw metadata text by
                                        // label, not read as JSON keys; a contact is created only
                                        // if at least one of the listed labels appears.
                                        string metadata = json["metadata"];

                                        string fname = "";
                                        string lname = "";
                                        string city = "";
                                        string country = "";
                                        string street = "";
                                        string email = "";
                                        string mobilephone = "";
                                        string company = "";
                                        string position = "";

                                        if (metadata.Contains("firstName") || metadata.Contains("lastName") || metadata.Contains("homeCity") || metadata.Contains("homeCountry") || metadata.Contains("homeStreet") || metadata.Contains("email") || metadata.Contains("mobilePhone"))
                                        {


                                            try
                                            {
                                                int firstNameIndex = metadata.IndexOf("firstName");
                                                // The first attempt takes the text from the label on;
                                                // if that throws, the catch retries with a fixed 20
                                                // characters, and in both cases the text after the
                                                // first ':' with all digits removed becomes the first
                                                // name. With no label the name stays empty.
                                                string firstNameText = metadata.Substring(firstNameIndex);
                                                string[] firstNameParts = firstNameText.Split(':');

                                                string firstNameValue = firstNameParts[1];
                                                fname = Regex.Replace(firstNameValue, @"[0-9]", "");
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    int firstNameIndex = metadata.IndexOf("firstName");
                                                    string firstNameText = metadata.Substring(firstNameIndex, (20));
                                                    string[] firstNameParts = firstNameText.Split(':');

                                                    string firstNameValue = firstNameParts[1];
                                                    fname = Regex.Replace(firstNameValue, @"[0-9]", "");
                                                }
                                                catch { }
                                            }
                                            try
                                            {
                                                int lastNameIndex = metadata.IndexOf("lastName");
                                                // Each remaining field follows the same pattern:
                                                // find the label, take the text from it on, take the
                                                // text after the first ':' and clean it; if any step
                                                // throws, that field stays empty.
                                                string lastNameText = metadata.Substring(lastNameIndex);
                                                string[] lastNameParts = lastNameText.Split(':');

                                                string lastNameValue = lastNameParts[1];
                                                lname = Regex.Replace(lastNameValue, @"[0-9]", "");
                                            }
                                            catch
                                            {
                                            }
                                            int cityIndex = metadata.IndexOf("homeCity");
                                            try
                                            {
                                                string cityText = metadata.Substring(cityIndex);
                                                string[] cityParts = cityText.Split(':');

                                                string cityValue = cityParts[1];
                                                // \d+$ removes only digits at the end of the cut
                                                // text, such as a trailing 12 in "Springfield12";
                                                // commas then become spaces.
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);

                                                string cleanedCity = rgx.Replace(cityValue, replacement);
                                                city = cleanedCity.Replace(",", " ");
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                int countryIndex = metadata.IndexOf("homeCountry");
                                                string countryText = metadata.Substring(countryIndex);
                                                string[] countryParts = countryText.Split(':');

                                                string countryValue = countryParts[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                country = rgx.Replace(countryValue, replacement);

                                            }
                                            catch
                                            {
                                                country = "";
                                            }
                                            try
                                            {
                                                int streetIndex = metadata.IndexOf("homeStreet");
                                                string streetText = metadata.Substring(streetIndex);
                                                string[] streetParts = streetText.Split(':');

                                                string streetValue = streetParts[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                string cleanedStreet = rgx.Replace(streetValue, replacement);
                                                street = cleanedStreet.Replace(",", " ");
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                int emailIndex = metadata.IndexOf("email");
                                                // The trailing digits, the next label's length, are
                                                // removed from the result.
                                                string emailText = metadata.Substring(emailIndex);
                                                string[] emailParts = emailText.Split(':');

                                                string emailValue = emailParts[1];
                                                email = Regex.Replace(emailValue, @"[0-9]+$", "");
                                            }
                                            catch
                                            {

                                            }
                                            try
                                            {
                                                int mobileIndex = metadata.IndexOf("mobilePhone");
                                                string mobileText = metadata.Substring(mobileIndex);
                                                string[] mobileParts = mobileText.Split(':');

                                                // The mobile phone value keeps its declared length,
                                                // the digits before the ':', and ends up in the
                                                // business telephone field below.
                                                mobilephone = mobileParts[1].Substring(0, int.Parse(Regex.Match(mobileParts[0], @"\d+$").Value));
                                            }
                                            catch
                                            {

                                            }
                                            try
                                            {
                                                int companyIndex = metadata.IndexOf("company");
                                                string companyText = metadata.Substring(companyIndex);
                                                string[] companyParts = companyText.Split(':');

                                                string companyValue = companyParts[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                company = rgx.Replace(companyValue, replacement);
                                            }
                                            catch
                                            {

                                            }
                                            try
                                            {
                                                int jobTitleIndex = metadata.IndexOf("jobTitle");
                                                string jobTitleText = metadata.Substring(jobTitleIndex);
                                                string[] jobTitleParts = jobTitleText.Split(':');

                                                string jobTitleValue = jobTitleParts[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                position = rgx.Replace(jobTitleValue, replacement);
                                            }
                                            catch
                                            {

                                            }
                                            MapiContact contact = new MapiContact();
                                            // Company and job title go into the professional set,
                                            // and the company is assigned again on the next lines;
                                            // the display name is first and last name joined with
                                            // a space.
                                            contact.ProfessionalInfo = new MapiContactProfessionalPropertySet(company, position);
                                            contact.NameInfo.DisplayName = fname + " " + lname;
                                            contact.Telephones.BusinessTelephoneNumber = mobilephone;
                                            contact.ProfessionalInfo.CompanyName = company;
                                            contact.ElectronicAddresses.Email1 = (MapiContactElectronicAddress)email;

                                            // City, street and country are joined with no
                                            // separator into the single home address text.
                                            contact.PhysicalAddresses.HomeAddress.Address = city + street + country;
                                            // Contacts always go to the root subfolder named
                                            // exactly Contacts, which the predefined folder
                                            // created for any folder whose name contains Contacts
                                            // provides.
                                            myfolder = pst.RootFolder.GetSubFolder("Contacts");
                                            myfolder.AddMapiMessageItem(contact);
                                        }
                                    }
                                    #endregion
                        
                                    #region "calendars"
                                    else if (global_var.chk_folder[row, row + 1].Contains("Calendars ") || global_var.chk_file_extnsn == "META")
                                    {
                                        string tzidPart;
                                        fileName = file.Name;
                                        string metaText = File.ReadAllText(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[row, row + 1].Trim() + @"\" + fileName);
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        string subject = json["subject"];
                                        string sender = json["sender"];
                                        string date = json["date"];
                                        string metadata = json["metadata"];
                                        // The TZID test is case-insensitive, but the matching
                                        // below is case-sensitive, so lower-case tzid text finds
                                        // no matches and the later parse of the empty times array
                                        // yields DateTime.MinValue for both times.
                                        if (metadata.ToUpper().Contains("TZID"))
                                        {
                                            Regex regex = new Regex(@"TZID");
                                            int timeCount = 0;
                                            string[] times = new string[50];
                                            foreach (Match match in regex.Matches(metadata))
                                            {
                                                // Each cut starts at a TZID match and runs to the end;
                                                // the text after the first ':' in it must start with a
                                                // basic ISO stamp such as 20240115T093000.
                                                tzidPart = metadata.Substring(match.Index);
                                                string[] timeParts = tzidPart.Split(':');

                                                string compactTime = timeParts[1];

                                                // The stamp 20240115T093000 is rebuilt as
                                                // "2024-01-15 T 09:30:00"; removing T on the next
                                                // line leaves "2024-01-15  09:30:00", which
                                                // Convert.ToDateTime accepts.
                                                string spacedTime = (compactTime.Substring(0, 4) + "-" + compactTime.Substring(4, 2) + "-" + compactTime.Substring(6, 2) + " " + compactTime.Substring(8, 1) + " " + compactTime.Substring(9, 2) + ":" + compactTime.Substring(11, 2) + ":" + compactTime.Substring(13, 2));
                                                string timeText = spacedTime.Replace("T", "");
                                                times[timeCount] = timeText;
                                                timeCount++;
                                            }
                                            // The first stamp parsed is endTime and the second
                                            // startTime; a single stamp leaves times[1] null, which
                                            // converts to DateTime.MinValue.
                                            string endText = times[0];
                                            DateTime endTime = Convert.ToDateTime(endText);
                                            string startText = times[1];
                                            DateTime startTime = Convert.ToDateTime(startText);
                                            // Calendar items go to the predefined Calendars folder,
                                            // created here when no folder name containing Calendar
                                            // has made it yet.
                                            myfolder = pst.CreatePredefinedFolder("Calendars", StandardIpmFolder.Appointments);

                                            // An empty location, the metadata subject as summary,
                                            // an empty description and the two parsed times are
                                            // passed to MapiCalendar in the order shown.
                                            MapiCalendar calendar = new MapiCalendar("", subject, "", startTime, endTime);
                                            myfolder.AddMapiMessageItem(calendar);
                                        }
                                    }
                                    #endregion
                                }
                            }
                            #endregion

                            #region ics file extension
                            else if (file.Extension == ".ics")
                            {
                                // .ics files are converted without the stop, pause or trial checks
                                // used above, and they do not advance mail_count.
                                string icsFileName = file.Name;
                                // Aspose parses the iCalendar file directly; a parse failure
                                // reaches the outer catch and ends this folder.
                                var appointment = Aspose.Email.Mail.Appointment.Load(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[row,row+1].Trim() + @"\" + icsFileName);
                                string subject = appointment.Summary;
                                string location = appointment.Location;
                                string description = appointment.Description;
                                DateTime startDate = appointment.StartDate;
                                DateTime endDate = appointment.EndDate;
                                myfolder = pst.CreatePredefinedFolder("Calendars", StandardIpmFolder.Appointments);
                                // The MapiCalendar constructor takes location, summary,
                                // description, start and end in that order, filled here from the
                                // appointment's own fields.
                                MapiCalendar calendar = new MapiCalendar(location, subject, description, startDate, endDate);
                                myfolder.AddMapiMessageItem(calendar);
                            }
                            #endregion
                        
                        }
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        MessageBox.Show(global_var.chk_folder[row, row + 1] + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // The success message appears when the loop ends with nothing failed, also after a
                // cancel.
                if (!failed)
                    MessageBox.Show("Conversion Done Successfully!" + Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                global_var.mail_count = 0;
                global_var.frmclose = false;
                // Disposing the last PST writes and closes the output file; splits and archive
                // changes have already disposed their earlier PSTs.
                pst.Dispose();
            }
        }
    }
}
