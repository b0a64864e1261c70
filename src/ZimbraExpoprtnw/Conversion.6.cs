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
                StringBuilder result = new StringBuilder();

                // Any leftover test.pst in the temp folder is removed so that
                // PersonalStorage.Create on the next line starts from an empty file.
                if (System.IO.File.Exists(System.IO.Path.GetTempPath() + "test" + ".pst")) ////to delete test.pst file 
                {
                    System.IO.File.Delete(System.IO.Path.GetTempPath() + "test" + ".pst");
                }
                PersonalStorage pst = PersonalStorage.Create(System.IO.Path.GetTempPath() + "test" + ".pst", FileFormatVersion.Unicode);
                int m = 0;
                string strPath = System.IO.Path.GetTempPath();
                // Clearing tgz_path makes the first row's archive path count as new, which forces
                // a PST to be opened for it.
                global_var.tgz_path = "";
                string file_size = "";
                // Set when a folder or a message could not be converted, so the success message is
                // shown only after a run in which everything went through.
                bool failed = false;
                // Split counters for mail and for .meta items; they run across the whole method,
                // and both branches number a split-off PST from valiie, so each gets a new "(n)".
                int valiie = 0, viiie = 0;
                string file_extn = "";
                FolderInfo myfolder = null;
                // Working folder for the intermediate .msg files; it is (re)created at the start
                // of every row, so it exists before any save.
                string dirLoacl = System.IO.Path.GetTempPath() + @"BelvoTo-PST\";
                // Attachments are written to this folder and then re-read from disk, so the
                // attachment loop below depends on it being writable.
                string dirLoacl2 = System.IO.Path.GetTempPath() + @"\ZIMBRA_Attachments\";
               
                // Each row m reads the archive path from chk_folder[m, m] and the folder name from
                // chk_folder[m, m + 1], both on and beside the diagonal; for example, row 2 uses
                // chk_folder[2, 2] and chk_folder[2, 3].
                for (m = 0; m < global_var.pos; m++)
                {
                 
                    // Any exception not caught further in ends processing of the current folder
                    // with an error message, and the loop moves on to the next row.
                    try
                    {
                        // Cancelling stops before the next folder starts; the PST already open
                        // stays open until the dispose after the loop.
                        if (global_var.stop) break; //if user cancel the conversion it comes out of loop

                        System.IO.DirectoryInfo directorypath4 = System.IO.Directory.CreateDirectory(@dirLoacl);
                        System.IO.Directory.CreateDirectory(@dirLoacl2);
                        System.IO.Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PST\");
                        // These shared fields describe the folder in progress; mail_count and
                        // total_count are reset here, so the trial cap and the counts are per
                        // folder, not per run.
                        global_var.chk_folder_name = global_var.chk_folder[m, m];
                        global_var.tgz_folder_name = global_var.chk_folder[m, m + 1];
                        global_var.mail_count = 0;
                        global_var.total_count = 0;
                        global_var.tgz_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[m, m]);

                        // A new PST is opened only when the archive path changes, so consecutive
                        // rows from the same archive share one PST and get one subfolder each;
                        // rows must therefore be grouped by archive to avoid a second Create for
                        // the same file name.
                        if (global_var.tgz_path != global_var.chk_folder[m, m])
                        {
                            pst.Dispose();
                            pst = PersonalStorage.Create(global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + ".pst", FileFormatVersion.Unicode);
                            // pst_path follows whichever PST is currently being written, because
                            // the split checks measure this file's size on disk.
                            global_var.pst_path = global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + ".pst";
                        }
                        global_var.tgz_path = global_var.chk_folder[m, m];
                        // Every folder first gets a plain root subfolder named after the source
                        // folder; the special kinds below also get a predefined folder.
                        pst.RootFolder.AddSubFolder(global_var.chk_folder[m, m + 1]);
                        if (global_var.chk_folder[m, m + 1] == "Tasks")
                        {
                            // The name test is exact for Tasks but a substring test for Calendar
                            // and Contacts, so a folder named, for example, Work Contacts also
                            // creates the predefined Contacts folder.
                            myfolder = pst.CreatePredefinedFolder("Tasks", StandardIpmFolder.Tasks);
                        }
                        if (global_var.chk_folder[m, m + 1].Contains("Calendar"))
                        {
                            // The predefined calendar folder is named Calendars, and the calendar
                            // and .ics branches later add to it by that exact name.
                            myfolder = pst.CreatePredefinedFolder("Calendars", StandardIpmFolder.Appointments);
                        }
                        if (global_var.chk_folder[m, m + 1].Contains("Contacts"))
                        {
                            myfolder = pst.CreatePredefinedFolder("Contacts", StandardIpmFolder.Contacts);
                        }
                        // Whatever the predefined branches assigned, myfolder ends up as the
                        // subfolder named after the source folder, so mail, briefcase items and
                        // tasks go there; contacts and calendar items later switch to the
                        // predefined folders by name.
                        myfolder = pst.RootFolder.GetSubFolder(global_var.chk_folder[m, m + 1]);
                      
                        //////////////////////////  Html conversion //////////////////
                        DirectoryInfo directorypath5 = Directory.CreateDirectory(@strPath + "BelvotoZimbraExportHTML\\");
                        // Source files for this folder are expected under the temp export tree at
                        // archive name \ folder name \, already extracted before this method runs.
                        DirectoryInfo folderpath = new DirectoryInfo(@strPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[m,m+1] + @"\");
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(@strPath + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + @"\"+ global_var.chk_folder[m,m+1] + @"\"));

                        // The three Union steps list all .eml files first, then .meta, then .ics,
                        // so mail in a folder is always processed before its metadata and
                        // appointments.
                        var filesall = folderpath.GetFiles("*.eml").Union(folderpath.GetFiles("*.meta")).Union(folderpath.GetFiles("*.ics")).ToArray();
                        // total_count holds the number of files found for this folder, computed by
                        // a second directory scan that uses the same filters.
                        global_var.total_count = folderpath.GetFiles("*.eml").Union(folderpath.GetFiles("*.meta")).Union(folderpath.GetFiles("*.ics")).ToArray().Length;
                        string htmlfilenm="";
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
                                        htmlfilenm = file.Name;

                                        var msg = Aspose.Email.Mail.MailMessage.Load(@strPath + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[m,m+1]+ "\\"  + htmlfilenm);
                                        MailAddressCollection toadd = msg.To;
                                        MailAddress fromadd = msg.From;
                                        string bdy=msg.HtmlBody;
                                        string bdy1 = msg.Body;
                                        string sj = msg.Subject;
                                        DateTime dt = msg.Date;
                                        // Keeps only ASCII letters, digits, '.', '_', space and
                                        // '-' so the subject can be used as a file name; for
                                        // example, "Re: Q3/Budget?" becomes "Re Q3Budget" and an
                                        // empty subject leaves result empty.
                                        foreach (char c in msg.Subject)
                                        {
                                            if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                            {
                                                result.Append(c);
                                            }
                                        }
                                        int abc = 0;
                                    
                                        #region Original
                                        // A new MailMessage receives only recipients, sender, both
                                        // bodies, subject, date and re-saved attachments, so other
                                        // headers of the loaded message do not reach the PST.
                                        MailMessage msg1 = new MailMessage();
                                        msg1.To = msg.To;
                                        try
                                        {
                                            // If assigning the sender throws, a fixed placeholder
                                            // address is used so the message can still be saved.
                                            msg1.From = msg.From;
                                        }
                                        catch { msg1.From = (MailAddress)"example@example.com"; }
                                        msg1.HtmlBody = msg.HtmlBody;
                                        msg1.Body = msg.Body;

                                        try
                                        {
                                            // If assigning the subject throws, the literal
                                            // No_Subject is stored instead.
                                            msg1.Subject = msg.Subject;
                                        }
                                        catch { msg1.Subject = "No_Subject"; }
                                        msg1.Date = msg.Date;
                                   
                                        #endregion

                                        #region add_msgs_in_pst
                                        // Splitting is active only when split_size is non-empty,
                                        // for example "500 MB" or "2 GB"; the check runs before
                                        // each message is added, so a PST can grow past the limit
                                        // by up to one message.
                                        if (global_var.split_size != "")
                                        {
                                            FileInfo f = new FileInfo(@global_var.pst_path.ToString());
                                            if (@global_var.split_size.Contains("MB"))
                                            {
                                                // Bytes are turned into the unit named in
                                                // split_size: 524,288,000 bytes / 1,048,576 gives
                                                // 500.00, formatted as "500.00 MB".
                                                file_size = ((Convert.ToDouble(f.Length)) / 1048576).ToString(".00") + " MB";
                                            }
                                            else if (@global_var.split_size.Contains("GB"))
                                            {
                                                file_size = ((Convert.ToDouble(f.Length)) / 1073741824).ToString(".00") + " GB";
                                            }
                                            // The unit suffixes are removed from both sides and
                                            // the numbers are compared; with a limit of "500 MB"
                                            // the size "500.00 MB" gives 500.00 >= 500, which
                                            // triggers a new PST. Both the format and the parse
                                            // use the current culture, so decimal separators
                                            // match.
                                            if (Convert.ToDouble((file_size.Replace(" MB", "")).Replace(" GB", "")) >= Convert.ToDouble((@global_var.split_size.Replace(" MB", "")).Replace(" GB", "")))
                                            {
                                                // The full PST is disposed before its successor is
                                                // created, which closes the file before writing
                                                // moves on.
                                                pst.Dispose();

                                                valiie++;
                                                // The successor is named from the archive name plus
                                                // the counter in parentheses, such as user1(1).pst,
                                                // and receives only the current folder's subfolder.
                                                pst = PersonalStorage.Create(global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + "(" + valiie + ")" + ".pst", FileFormatVersion.Unicode);
                                                pst.RootFolder.AddSubFolder(global_var.chk_folder[m,m+1]);
                                                myfolder = pst.RootFolder.GetSubFolder(global_var.chk_folder[m,m+1]);
                                                // pst_path now points at the new file, so the next
                                                // size check measures it instead of the full one.
                                                global_var.pst_path = global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + "(" + valiie + ")" + ".pst";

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
                                                attach.Save(@dirLoacl2 + attachName);
                                                msg1.Attachments.Add(new Aspose.Email.Mail.Attachment(@dirLoacl2 + attachName));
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
                                        msg1.Save(@dirLoacl + result.ToString() + valiie + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                        myfolder.AddMessage(MapiMessage.FromFile(@dirLoacl + result.ToString() + valiie + ".msg"));
                                    
                                        // The count rises only after the message is in the PST, so
                                        // failed messages do not use up the trial allowance.
                                        global_var.mail_count = global_var.mail_count + 1;
                                        result.Clear();
                                        #endregion
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed message is reported, and its subject stem is
                                        // cleared so it does not reach the next file name.
                                        result.Clear();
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
                                    if (global_var.chk_folder[m,m+1] == "Briefcase")
                                    {
                                        htmlfilenm = file.Name;
                                        string s = File.ReadAllText(strPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[m,m+1] + @"\" + htmlfilenm);
                                        // The .meta file is JSON; fields are read by key from the
                                        // dynamic object, and a missing key leaves the string
                                        // null.
                                        dynamic obj = JsonConvert.DeserializeObject(s);
                                        string subj = obj["subject"];
                                        string dte = obj["date"];
                                        string send = obj["sender"];
                                        string metadata = obj["metadata"];
                                        string Path2 = obj["Path"];
                                        string[] Filepath2 = Path2.Split('/');
                                        // Only entries whose Path value contains Briefcase produce
                                        // an item; when Path is missing, the Split above fails
                                        // first and the outer catch ends the folder.
                                        if (Path2.Contains("Briefcase"))
                                        {
                                            var Brief_msgToPst1 = new MailMessage();
                                            // The sender text is used as both recipient and
                                            // sender, so it must parse as an address or the cast
                                            // throws. The Briefcase file lies beside its .meta under
                                            // the last part of Path ("report.pdf" for
                                            // "/Briefcase/report.pdf") and is attached from there.
                                            Brief_msgToPst1.To = (MailAddressCollection)send;
                                            Brief_msgToPst1.From = (MailAddress)send;
                                            Brief_msgToPst1.Subject = subj;
                                            try
                                            {
                                                Brief_msgToPst1.Attachments.Add(new Aspose.Email.Mail.Attachment(strPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[m,m+1] + @"\" + Filepath2[Filepath2.Length - 1]));
                                            }
                                            catch { }
                                            // Same size-based rollover as for mail, taking the
                                            // next "(n)" suffix from the same counter.
                                            if (global_var.split_size != "")
                                            {
                                                FileInfo f = new FileInfo(@global_var.pst_path.ToString());
                                                if (@global_var.split_size.Contains("MB"))
                                                {
                                                    file_size = ((Convert.ToDouble(f.Length)) / 1048576).ToString(".00") + " MB";
                                                }
                                                else if (@global_var.split_size.Contains("GB"))
                                                {
                                                    file_size = ((Convert.ToDouble(f.Length)) / 1073741824).ToString(".00") + " GB";
                                                }
                                                if ((Convert.ToDouble((file_size.Replace(" MB", "")).Replace(" GB", "")) >= Convert.ToDouble((@global_var.split_size.Replace(" MB", "")).Replace(" GB", ""))))
                                                {
                                                    pst.Dispose();
                                                    viiie = ++valiie;

                                                    pst = PersonalStorage.Create(global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + "(" + viiie + ")" + ".pst", FileFormatVersion.Unicode);
                                                    pst.RootFolder.AddSubFolder(global_var.chk_folder[m,m+1]);
                                                    myfolder = pst.RootFolder.GetSubFolder(global_var.chk_folder[m,m+1]);
                                                    global_var.pst_path = global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + "(" + viiie + ")" + ".pst";
                                                }
                                            }

                                            // The .msg name is whatever result holds, normally
                                            // empty after the last mail was stored, plus the
                                            // counter, such as 0.msg.
                                            Brief_msgToPst1.Save(@dirLoacl + result.ToString() + viiie + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);
                                            myfolder.AddMessage(MapiMessage.FromFile(@dirLoacl + result.ToString() + viiie + ".msg"));
                                            global_var.mail_count = global_var.mail_count + 1;
                                            result.Clear();


                                        }
                                    }
                                    #endregion
                                    #region task
                                    // moving .meta file tasks to pst
                                    else if (global_var.chk_folder[m,m+1].Contains("Tasks"))
                                    {
                                        htmlfilenm = file.Name;
                                        string s = File.ReadAllText(strPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[m,m+1]+ @"\" + htmlfilenm);
                                        dynamic obj = JsonConvert.DeserializeObject(s);
                                        // Task dates come from the raw metadata text, not from
                                        // separate JSON fields; entries without VALUE=DATE are
                                        // counted but produce no task.
                                        string metadata = obj["metadata"];
                                        if (metadata.Contains("VALUE=DATE"))
                                        {
                                            string subj = obj["subject"];
                                            Regex regex = new Regex(@"VALUE=DATE");
                                            int tst1 = 0;
                                            string[] TIMS = new string[50];
                                            foreach (Match matchh in regex.Matches(metadata))
                                            {
                                                // Each cut starts at a VALUE=DATE match and runs to
                                                // the end; the text after the first ':' in that cut
                                                // must begin with an eight-digit date.
                                                string MdataDate = metadata.Substring(matchh.Index);

                                                string[] array2 = MdataDate.Split(':');

                                                string result2 = array2[1];
                                                string fractionPart = result2;

                                                // Eight digits such as 20240115 are rearranged to
                                                // 2024-01-15, which Convert.ToDateTime then parses
                                                // with the current culture.
                                                string Dt = fractionPart.Substring(0, 4) + "-" + fractionPart.Substring(4, 2) + "-" + fractionPart.Substring(6, 2);
                                                TIMS[tst1] = Dt;
                                                tst1++;
                                            }
                                            // The first date found is the start and the second is
                                            // the due date; if there is only one, TIMS[1] stays
                                            // null and Convert.ToDateTime returns
                                            // DateTime.MinValue for it.
                                            string task_dt_str = TIMS[0];
                                            string task_duedt_str = TIMS[1];
                                            DateTime taskdt = Convert.ToDateTime(task_dt_str);
                                            DateTime duedt = Convert.ToDateTime(task_duedt_str);
                                            MailMessage msg_task = new MailMessage();
                                            msg_task.Date = taskdt;
                                            msg_task.Date = duedt;
                                            msg_task.Subject = subj;
                                            // This file is written to the temp folder under the
                                            // archive name and counter; the task save below uses
                                            // the same path and replaces it.
                                            msg_task.Save(@strPath+global_var.tgz_name + "(" + viiie + ")" + ".msg", Aspose.Email.Mail.SaveOptions.DefaultMsgUnicode);

                                            // The task gets the subject, an empty body and the two
                                            // parsed dates, and is marked assigned and personal
                                            // with the current time as its last update before
                                            // being added to the folder's own subfolder.
                                            MapiTask myTask = new MapiTask(subj, "", taskdt, duedt);
                                            myTask.History = MapiTaskHistory.Assigned;
                                            myTask.LastUpdate = DateTime.Now;
                                            myTask.Sensitivity = MapiSensitivity.Personal;
                                            myTask.Save(@strPath + global_var.tgz_name + "(" + viiie + ")" + ".msg", TaskSaveFormat.Msg);
    
                                            myfolder.AddMapiMessageItem(myTask);
                                        }

                                        // The counter and mail_count rise for every .meta file in
                                        // a task folder, whether or not a task was created.
                                        viiie++;
                                        global_var.mail_count = global_var.mail_count + 1;
                                    #endregion
                                    }
                                    #region contacts
                                    // moving .meta file contact to pst for Contacts 
                                    else if (global_var.chk_folder[m,m+1].Contains("Contacts"))
                                    {
                                        htmlfilenm = file.Name;
                                        string s = File.ReadAllText(@strPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[m, m + 1] + @"\" + htmlfilenm);
                                        dynamic obj = JsonConvert.DeserializeObject(s);
                                        // Contact fields are cut out of the raw metadata text by
                                        // label, not read as JSON keys; a contact is created only
                                        // if at least one of the listed labels appears.
                                        string metadat = obj["metadata"];

                                        string fname = "";
                                        string lname = "";
                                        string city = "";
                                        string country = "";
                                        string homestrt = "";
                                        string workhone = "";
                                        string email = "";
                                        string mobilephone = "";
                                        string comp = "";
                                        string position = "";

                                        if (metadat.Contains("firstName") || metadat.Contains("lastName") || metadat.Contains("homeCity") || metadat.Contains("homeCountry") || metadat.Contains("homeStreet") || metadat.Contains("email") || metadat.Contains("mobilePhone"))
                                        {


                                            try
                                            {
                                                int index1 = metadat.IndexOf("firstName");
                                                // The first attempt takes the text from the label on;
                                                // if that throws, the catch retries with a fixed 20
                                                // characters, and in both cases the text after the
                                                // first ':' with all digits removed becomes the first
                                                // name. With no label the name stays empty.
                                                string string1 = metadat.Substring(index1);
                                                string[] array2 = string1.Split(':');

                                                string result2 = array2[1];
                                                fname = Regex.Replace(result2, @"[0-9]", "");
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    int index1 = metadat.IndexOf("firstName");
                                                    string string1 = metadat.Substring(index1, (20));
                                                    string[] array2 = string1.Split(':');

                                                    string result2 = array2[1];
                                                    fname = Regex.Replace(result2, @"[0-9]", "");
                                                }
                                                catch { }
                                            }
                                            try
                                            {
                                                int index2 = metadat.IndexOf("lastName");
                                                // Each remaining field follows the same pattern:
                                                // find the label, take the text from it on, take the
                                                // text after the first ':' and clean it; if any step
                                                // throws, that field stays empty.
                                                string string2 = metadat.Substring(index2);
                                                string[] array3 = string2.Split(':');

                                                string result3 = array3[1];
                                                lname = Regex.Replace(result3, @"[0-9]", "");
                                            }
                                            catch
                                            {
                                            }
                                            int index3 = metadat.IndexOf("homeCity");
                                            try
                                            {
                                                string string3 = metadat.Substring(index3);
                                                string[] array4 = string3.Split(':');

                                                string result4 = array4[1];
                                                // \d+$ removes only digits at the end of the cut
                                                // text, such as a trailing 12 in "Springfield12";
                                                // commas then become spaces.
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);

                                                string result8 = rgx.Replace(result4, replacement);
                                                city = result8.Replace(",", " ");
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                int index4 = metadat.IndexOf("homeCountry");
                                                string string4 = metadat.Substring(index4);
                                                string[] array5 = string4.Split(':');

                                                string result5 = array5[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                country = rgx.Replace(result5, replacement);

                                            }
                                            catch
                                            {
                                                country = "";
                                            }
                                            try
                                            {
                                                int index5 = metadat.IndexOf("homeStreet");
                                                string string5 = metadat.Substring(index5);
                                                string[] array6 = string5.Split(':');

                                                string result6 = array6[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                string result9 = rgx.Replace(result6, replacement);
                                                homestrt = result9.Replace(",", " ");
                                            }
                                            catch
                                            {
                                            }
                                            try
                                            {
                                                int index6 = metadat.IndexOf("email");
                                                // The trailing digits, the next label's length, are
                                                // removed from the result.
                                                string string6 = metadat.Substring(index6);
                                                string[] array7 = string6.Split(':');

                                                string result7 = array7[1];
                                                email = Regex.Replace(result7, @"[0-9]+$", "");
                                            }
                                            catch
                                            {

                                            }
                                            try
                                            {
                                                int index7 = metadat.IndexOf("mobilePhone");
                                                string string7 = metadat.Substring(index7);
                                                string[] array8 = string7.Split(':');

                                                // The mobile phone value keeps its declared length,
                                                // the digits before the ':', and ends up in the
                                                // business telephone field below.
                                                mobilephone = array8[1].Substring(0, int.Parse(Regex.Match(array8[0], @"\d+$").Value));
                                            }
                                            catch
                                            {

                                            }
                                            try
                                            {
                                                int index8 = metadat.IndexOf("company");
                                                string string8 = metadat.Substring(index8);
                                                string[] array9 = string8.Split(':');

                                                string result9 = array9[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                comp = rgx.Replace(result9, replacement);
                                            }
                                            catch
                                            {

                                            }
                                            try
                                            {
                                                int index9 = metadat.IndexOf("jobTitle");
                                                string string9 = metadat.Substring(index9);
                                                string[] array10 = string9.Split(':');

                                                string result10 = array10[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                position = rgx.Replace(result10, replacement);
                                            }
                                            catch
                                            {

                                            }
                                            MapiContact contact = new MapiContact();
                                            // Company and job title go into the professional set,
                                            // and the company is assigned again on the next lines;
                                            // the display name is first and last name joined with
                                            // a space.
                                            contact.ProfessionalInfo = new MapiContactProfessionalPropertySet(comp, position);
                                            contact.NameInfo.DisplayName = fname + " " + lname;
                                            contact.Telephones.BusinessTelephoneNumber = mobilephone;
                                            contact.ProfessionalInfo.CompanyName = comp;
                                            contact.ElectronicAddresses.Email1 = (MapiContactElectronicAddress)email;

                                            // City, street and country are joined with no
                                            // separator into the single home address text.
                                            contact.PhysicalAddresses.HomeAddress.Address = city + homestrt + country;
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
                                    else if (global_var.chk_folder[m, m + 1].Contains("Calendars ") || global_var.chk_file_extnsn == "META")
                                    {
                                        string tzid;
                                        htmlfilenm = file.Name;
                                        string s = File.ReadAllText(@strPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[m, m + 1].Trim() + @"\" + htmlfilenm);
                                        dynamic obj = JsonConvert.DeserializeObject(s);
                                        string subj = obj["subject"];
                                        string sendr = obj["sender"];
                                        string dte = obj["date"];
                                        string metad = obj["metadata"];
                                        // The TZID test is case-insensitive, but the matching
                                        // below is case-sensitive, so lower-case tzid text finds
                                        // no matches and the later parse of the empty TIMS array
                                        // yields DateTime.MinValue for both times.
                                        if (metad.ToUpper().Contains("TZID"))
                                        {
                                            Regex regex = new Regex(@"TZID");
                                            int tst1 = 0;
                                            string[] TIMS = new string[50];
                                            foreach (Match matchh in regex.Matches(metad))
                                            {
                                                // Each cut starts at a TZID match and runs to the end;
                                                // the text after the first ':' in it must start with a
                                                // basic ISO stamp such as 20240115T093000.
                                                tzid = metad.Substring(matchh.Index);
                                                string[] array2 = tzid.Split(':');

                                                string result2 = array2[1];

                                                string fractionPart = result2;

                                                // The stamp 20240115T093000 is rebuilt as
                                                // "2024-01-15 T 09:30:00"; removing T on the next
                                                // line leaves "2024-01-15  09:30:00", which
                                                // Convert.ToDateTime accepts.
                                                string Dt = (fractionPart.Substring(0, 4) + "-" + fractionPart.Substring(4, 2) + "-" + fractionPart.Substring(6, 2) + " " + fractionPart.Substring(8, 1) + " " + fractionPart.Substring(9, 2) + ":" + fractionPart.Substring(11, 2) + ":" + fractionPart.Substring(13, 2));
                                                string Dt1 = Dt.Replace("T", "");
                                                TIMS[tst1] = Dt1;
                                                tst1++;
                                            }
                                            // The first stamp parsed is caldt and the second
                                            // calduedt1; a single stamp leaves TIMS[1] null, which
                                            // converts to DateTime.MinValue.
                                            string caltaskdt = TIMS[0];
                                            DateTime caldt = Convert.ToDateTime(caltaskdt);
                                            string calduedt = TIMS[1];
                                            DateTime calduedt1 = Convert.ToDateTime(calduedt);
                                            string task1 = calduedt1.ToString();
                                            string task2 = caldt.ToString();
                                            // Calendar items go to the predefined Calendars folder,
                                            // created here when no folder name containing Calendar
                                            // has made it yet.
                                            myfolder = pst.CreatePredefinedFolder("Calendars", StandardIpmFolder.Appointments);

                                            // An empty location, the metadata subject as summary,
                                            // an empty description and the two parsed times are
                                            // passed to MapiCalendar in the order shown.
                                            MapiCalendar calendar = new MapiCalendar("", subj, "", calduedt1, caldt);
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
                                int ictds = 0;
                                string htmlfilenmss = file.Name;
                                // Aspose parses the iCalendar file directly; a parse failure
                                // reaches the outer catch and ends this folder.
                                var appint = Aspose.Email.Mail.Appointment.Load(@strPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[m,m+1].Trim() + @"\" + htmlfilenmss);
                                string Asubj = appint.Summary;
                                string loca = appint.Location;
                                string des = appint.Description;
                                DateTime Asdt = appint.StartDate;
                                DateTime Aedt = appint.EndDate;
                                string sdt = Asdt.ToString();
                                string edt = Aedt.ToString();
                                myfolder = pst.CreatePredefinedFolder("Calendars", StandardIpmFolder.Appointments);
                                // The MapiCalendar constructor takes location, summary,
                                // description, start and end in that order, filled here from the
                                // appointment's own fields.
                                MapiCalendar calendar1 = new MapiCalendar(loca, Asubj, des, Asdt, Aedt);
                                myfolder.AddMapiMessageItem(calendar1);
                            }
                            #endregion
                        
                        }
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        MessageBox.Show(global_var.chk_folder[m, m + 1] + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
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
