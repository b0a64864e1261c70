/*
 * Reads the per-folder export that an earlier step left under the temp directory and writes it
 * into one or more Unicode PST files, all from one static method that shares its state through
 * global_var. The outer loop walks the selected folders in global_var.chk_folder up to
 * global_var.pos. For each folder it classifies the contents from their .meta files and then finds
 * or creates the matching PST folder, held in targetFolder. The inner loop sends each file by extension:
 * .eml becomes a mail item through a temporary MSG file, .meta becomes a briefcase item, task,
 * contact or calendar entry built from its JSON, and .ics becomes an appointment. The stop, pause,
 * licence and split-size globals are read between items, and the PST is disposed and a message box
 * shown only after every folder has been tried.
 */
using Aspose.Email;
using Aspose.Email.Mail;
using Aspose.Email.Outlook;
using Aspose.Email.Outlook.Pst;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZimbraExpoprtnw
{
    partial class Conversion
    {
        //Converting To PST

        public static void pst_convert()
        {
            // Loads the library licence from a file path relative to the process working
            // directory, before any other library call, so the rest of the method runs under it.
            Aspose.Email.License license = new Aspose.Email.License();
            license.SetLicense("Aspose.Email.lic");
            // If stop is already set, nothing is created: no PST file is opened and no completion
            // message appears.
            if (global_var.stop == false)
            {
                // Holds the current PST size as text with a unit suffix, e.g. "512.40 MB". It is
                // rebuilt before each split check and parsed back into a number for the
                // comparison.
                string pst_size = "";
                // Suffix for the next split file. It starts at 1, so the first split-off file ends
                // in "(1).pst", and it grows by one after each split.
                int pst_count = 1;
                // Set when a folder or an item could not be converted, so the success message is
                // shown only after a run in which everything went through.
                bool failed = false;
                // Collects the filename-safe characters of a mail subject to name that item's
                // temporary MSG file. The builder is shared across items and cleared after each
                // item is added.
                StringBuilder subjectName = new StringBuilder();
                // Attachments are written here before they are re-attached. Path.GetTempPath
                // already ends in a backslash, so the doubled separator is normalised later by
                // Path.GetFullPath.
                string attachment_path = System.IO.Path.GetTempPath() + "\\ZIMBRA_Attachments\\";
                System.IO.Directory.CreateDirectory(attachment_path);
                int j = 0;
                string temp = System.IO.Path.GetTempPath();
                // Intermediate MSG files go into this PST folder under the temp directory before
                // they are read back into the output file. CreateDirectory does nothing when the
                // folder already exists.
                System.IO.Directory.CreateDirectory(temp + @"PST");
                System.IO.Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PST\");
                // fi_contact and fi_subcal are fallback targets: they receive contacts and
                // calendar entries when adding to targetFolder throws.
                Aspose.Email.Outlook.Pst.FolderInfo fi_contact = null;
                Aspose.Email.Outlook.Pst.FolderInfo targetFolder = null;
                Aspose.Email.Outlook.Pst.FolderInfo fi_subcal = null;
                // Row j of chk_folder is read diagonally: entry [j, j] holds an archive path whose
                // name without extension becomes tgz_name, and entry [j, j+1] holds the folder
                // name. The first row is read here so the initial PST can be named before the loop
                // starts.
                global_var.tgz_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[j, j]);
                global_var.tgz_folder_name = global_var.chk_folder[j, j + 1];

                // Creates the first output file as output + output_name + \PST\<archive>.pst in
                // Unicode format, and pst_path names it for the split checks. This variable is
                // replaced whenever a split happens and is disposed after the loop.
                Aspose.Email.Outlook.Pst.PersonalStorage personalStorage = Aspose.Email.Outlook.Pst.PersonalStorage.Create(global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + ".pst", FileFormatVersion.Unicode);
                global_var.pst_path = global_var.output + global_var.output_name + @"\PST\" + global_var.tgz_name + ".pst";
                int folderNumber = 1;
                string[] folders = new string[200];
                // One pass per selected folder, with global_var.pos as the number of rows to read.
                // The same diagonal row layout is re-read on each pass.
                for (j = 0; j < global_var.pos; j++)
                {
                    // Everything for a folder sits inside this try. Any exception abandons the
                    // rest of that folder's files, is reported in an error message, and the loop
                    // moves on to the next folder with the same open PST.
                    try
                    {
                        string isCalendar = "";
                        string isContact = "";
                        // A stop request is honoured at the start of each folder as well as before
                        // each item.
                        if (global_var.stop == true)
                        { break; }
                        global_var.tgz_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[j, j]);
                        global_var.tgz_folder_name = global_var.chk_folder[j, j + 1];
                        // This is the extraction folder for the current archive and folder, built
                        // from the same parts that the item loop uses later to load files.
                        DirectoryInfo folder = new DirectoryInfo(temp + "BelvotoZimbraExport\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[j, j + 1] + "\\");

                        // Classification pass: a .meta file whose text contains TZID marks the
                        // folder as a calendar, and one containing firstName marks it as contacts.
                        // The two checks are independent, so both flags can end up set.
                        FileInfo[] meta_files = folder.GetFiles("*.meta");
                        foreach (var metaFile in meta_files)
                        {
                            string metaText = File.ReadAllText(metaFile.FullName);
                            if (metaFile.Extension == ".meta")
                            {
                                // For folders whose name contains Inbox or Sent, the scan stops at
                                // the first .meta file before testing any markers, so such folders
                                // are never classed as calendar or contacts.
                                if (global_var.chk_folder[j, j + 1].Contains("Inbox") == true || global_var.chk_folder[j, j + 1].Contains("Sent") == true)
                                {
                                    break;
                                }
                            }
                            if (metaText.Contains("TZID"))
                            {
                                isCalendar = "Cal";
                            }
                            if (metaText.Contains("firstName"))
                            {
                                isContact = "Contact";
                            }
                        }
                        // Calendar folders first try the predefined Appointments folder under the
                        // folder's own name. If that call throws, an appointment-class folder is
                        // added under the root and kept in fi_subcal for the fallback when
                        // calendar entries are added.
                        if (isCalendar == "Cal")
                        {
                            folders[folderNumber] = global_var.chk_folder[j, j + 1];
                            try
                            {
                                targetFolder = personalStorage.CreatePredefinedFolder(global_var.chk_folder[j, j + 1], Aspose.Email.Outlook.Pst.StandardIpmFolder.Appointments);
                            }

                            catch
                            {
                                try
                                {
                                    fi_subcal = personalStorage.RootFolder.AddSubFolder(global_var.chk_folder[j, j + 1], "IPF.Appointment");
                                }
                                catch { }
                            }

                        }

                        // Contact folders first try the predefined folder named Contacts. If that
                        // throws and the name is not nested, a contact-class folder with the
                        // folder's own name is added under the root and kept in fi_contact.
                        if (isContact == "Contact")
                        {
                            try
                            {
                                targetFolder = personalStorage.CreatePredefinedFolder("Contacts", Aspose.Email.Outlook.Pst.StandardIpmFolder.Contacts);
                            }
                            catch
                            {
                                try
                                {
                                    if (!global_var.chk_folder[j, j + 1].Contains("\\"))
                                    {
                                        fi_contact = personalStorage.RootFolder.AddSubFolder(global_var.chk_folder[j, j + 1], "IPF.Contact");
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }


                        folderNumber++;
                        // Only a folder named exactly Tasks gets the predefined Tasks folder. This
                        // call has no try of its own, so an exception here skips the whole folder
                        // through the outer catch.
                        if (global_var.chk_folder[j, j + 1] == "Tasks")
                        {

                            targetFolder = personalStorage.CreatePredefinedFolder("Tasks", Aspose.Email.Outlook.Pst.StandardIpmFolder.Tasks);
                        }
                        // targetFolder is reset to the root-level folder with exactly this name, or null
                        // when there is none. For flat names this decides the target; for nested
                        // names the walk below replaces it.
                        targetFolder = personalStorage.RootFolder.GetSubFolder(global_var.chk_folder[j, j + 1]);

                        // Both counters are per folder, so the trial cap of 20 items applies to
                        // each folder separately rather than to the whole run.
                        global_var.mail_count = 0;
                        global_var.total_count = 0;
                        // Nested names such as A\B\C are split on backslashes and walked from the
                        // second segment, starting at the root-level folder named fs[0]. Each step
                        // looks up a segment under targetFolder and adds missing levels. targetFolder, as left
                        // after the walk, is where this folder's items are added.
                        if (global_var.chk_folder[j, j + 1].Contains("\\"))
                        {
                            Aspose.Email.Outlook.Pst.FolderInfo segmentFolder, childFolder;
                            Aspose.Email.Outlook.Pst.FolderInfo parentFolder = null;
                            string[] segments = global_var.chk_folder[j, j + 1].Split('\\');
                            int segmentCount = segments.Length;
                            targetFolder = personalStorage.RootFolder.GetSubFolder(segments[0]);
                            for (int k = 1; k < segmentCount; k++)
                            {
                                segmentFolder = targetFolder.GetSubFolder(segments[k]);
                                // When the segment is missing under targetFolder, earlier segments are
                                // tried as an existing parent. If none is found, a new folder is
                                // added under targetFolder: contact-class for contact folders, otherwise
                                // a plain folder that becomes targetFolder.
                                if (segmentFolder == null)
                                {
                                    for (int a = 0; a < k; a++)
                                    {
                                        parentFolder = targetFolder.GetSubFolder(segments[a]);
                                        if (parentFolder != null)
                                            break;
                                    }
                                    if (parentFolder == null)
                                    {
                                        if (isContact == "Contact")
                                        {
                                            fi_contact = targetFolder.AddSubFolder(segments[k], "IPF.Contact");

                                        }
                                        else
                                        {
                                            targetFolder = targetFolder.AddSubFolder(segments[k]);
                                        }
                                    }
                                    else
                                    {
                                        // An earlier segment exists as parentFolder, so targetFolder moves to
                                        // this segment beneath it. Unless this is the last segment
                                        // (segmentCount equal to k + 1), the following segment is added
                                        // below it and becomes targetFolder.
                                        childFolder = parentFolder.GetSubFolder(segments[k]);

                                        targetFolder = parentFolder.GetSubFolder(segments[k]);
                                        if (childFolder == null && segmentCount != (k + 1))
                                        {
                                            parentFolder.AddSubFolder(segments[k + 1]);
                                            targetFolder = parentFolder.GetSubFolder(segments[k + 1]);
                                        }
                                        else if (segmentCount != (k + 1))
                                        {
                                            if (isContact == "Contact")
                                            {
                                                fi_contact = childFolder.AddSubFolder(segments[k + 1], "IPF.Contact");
                                            }
                                            targetFolder = childFolder.AddSubFolder(segments[k + 1]);
                                            targetFolder = childFolder.GetSubFolder(segments[k + 1]);
                                        }
                                    }
                                }
                                else
                                {
                                    // The segment already exists, so the following segment is
                                    // added beneath it if it is missing. On the last segment, segments[k
                                    // + 1] lies past the end of the array, and the empty catch
                                    // absorbs that.
                                    try
                                    {
                                        childFolder = segmentFolder.GetSubFolder(segments[k + 1]);
                                        if (childFolder == null)
                                            segmentFolder = segmentFolder.AddSubFolder(segments[k + 1]);

                                    }
                                    catch { }
                                }

                            }
                        }
                        else
                        {
                            // A flat name not yet in the PST gets a plain folder under the root,
                            // which becomes targetFolder. A folder named Calendar is left null here, and
                            // the calendar branches pick their own target.
                            if (targetFolder == null)
                            {
                                if ((global_var.chk_folder[j, j + 1] != "Calendar")) personalStorage.RootFolder.AddSubFolder(global_var.chk_folder[j, j + 1]);
                                if ((global_var.chk_folder[j, j + 1] != "Calendar")) targetFolder = personalStorage.RootFolder.GetSubFolder(global_var.chk_folder[j, j + 1]);
                            }
                        }
                        global_var.total_count = 0;
                        // chk_folder_name receives the archive entry of the current row.
                        global_var.chk_folder_name = global_var.chk_folder[j, j];
                        int count = 0;
                        // CreateDirectory returns the existing folder unchanged, or creates it
                        // when it is missing, so the listing below never hits a missing directory.
                        DirectoryInfo dInfo = System.IO.Directory.CreateDirectory(temp + "BelvotoZimbraExport\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[j, j + 1].Trim() + "\\");
                        // Items are handled in the order .eml, then .meta, then .ics, with each
                        // group in the order the file system lists it.
                        FileInfo[] files = dInfo.GetFiles("*.eml").Union(dInfo.GetFiles("*.meta")).Union(dInfo.GetFiles("*.ics")).ToArray();

                        string filename = "";

                        // Lists the folder again only to store the item total in a global. It
                        // counts the same three patterns.
                        global_var.total_count = dInfo.GetFiles("*.eml").Union(dInfo.GetFiles("*.meta")).Union(dInfo.GetFiles("*.ics")).ToArray().Length;
                       
                        foreach (FileInfo file in files)
                        {
                            if ((file.Extension == ".eml"))
                            {
                                // Before each mail, stop ends this folder's item loop. Under the
                                // trial or expired licence values, the loop also ends once 20
                                // items have been counted for this folder.
                                if (global_var.stop == true)
                                {
                                    break;
                                }
                                if ((global_var.lic == "ZGVtbw") || (global_var.lic == "Expired"))
                                {
                                    if (global_var.mail_count >= 20)
                                    {
                                        break;
                                    }
                                }
                                if (global_var.stop == false)
                                {
                                    // While paused, the loop spins on Application.DoEvents so
                                    // window messages keep being handled. It exits only when
                                    // global_var.pause turns false, and stop is not checked inside
                                    // it.
                                    while (global_var.pause == true)
                                    {
                                        Application.DoEvents();
                                    }
                                    filename = file.Name;
                                    // Loads the extracted message by rebuilding its path from the
                                    // archive and folder names rather than using file.FullName.
                                    Aspose.Email.Mail.MailMessage oMsg = Aspose.Email.Mail.MailMessage.Load(temp + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[j, j + 1] + "\\" + filename);
                                    // Keeps only digits, ASCII letters, dot, underscore, space and
                                    // hyphen from the subject. For example, "Re: Plan #2 (final)"
                                    // yields "Re Plan 2 final" as the temporary file stem.
                                    foreach (char c in oMsg.Subject)
                                    {
                                        if (((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c == '.' || c == '_') || (c == ' ' || c == '-')))
                                            subjectName.Append(c);
                                    }
                                    // A fresh MailMessage receives the recipients, sender, both
                                    // bodies, subject and date. Attachments are added further
                                    // down, after they have been written to disk.
                                    MailMessage newMail = new MailMessage();
                                    newMail.To = oMsg.To;
                                    // If copying the sender throws, a fixed placeholder address is
                                    // used. A subject copy that throws becomes "No_Subject" in the
                                    // same way.
                                    try
                                    {
                                        newMail.From = oMsg.From;
                                    }

                                    catch
                                    {
                                        newMail.From = "example@example.com";
                                    }
                                    newMail.HtmlBody = oMsg.HtmlBody;
                                    newMail.Body = oMsg.Body;
                                    try
                                    {
                                        newMail.Subject = oMsg.Subject;
                                    }
                                    catch
                                    {
                                        newMail.Subject = "No_Subject";
                                    }
                                    
                                    newMail.Date = oMsg.Date;
                                    // An empty split_size means no splitting. Otherwise the file
                                    // at pst_path is measured before each item is added.
                                    if (global_var.split_size != "")
                                    {
                                        FileInfo pstfile = new FileInfo(global_var.pst_path);
                                        // The unit comes from the text of split_size. With "MB"
                                        // the length is divided by 1,048,576, with "GB" by
                                        // 1,073,741,824, and the result is formatted with two
                                        // decimals; 524,288,000 bytes gives "500.00 MB".
                                        if (global_var.split_size.Contains("MB"))
                                        {
                                            pst_size = (Convert.ToDouble(pstfile.Length) / (1024 * 1024)).ToString(".00") + " MB";
                                        }
                                        else if (global_var.split_size.Contains("GB"))
                                        {
                                            pst_size = (Convert.ToDouble(pstfile.Length) / (1024 * 1024 * 1024)).ToString(".00") + " GB";
                                        }
                                        // Both strings lose their unit and are compared as
                                        // numbers, so a split size of "500 MB" triggers once the
                                        // file reaches 500.00 MB. A split_size with neither unit
                                        // leaves pst_size as it was at the last check.
                                        if (Convert.ToDouble(pst_size.Replace(" MB", "").Replace(" GB", "")) >= Convert.ToDouble(global_var.split_size.Replace(" MB", "").Replace(" GB", "")))
                                        {
                                            // Disposing closes the current file before a new one
                                            // is created with the counter suffix. The current
                                            // folder name is re-added at the new root and targetFolder
                                            // moves to it, so the rest of this folder continues in
                                            // the new file.
                                            personalStorage.Dispose();
                                            personalStorage = Aspose.Email.Outlook.Pst.PersonalStorage.Create(global_var.output + global_var.output_name + @"\PST\Belvoto_Converted_PST(" + pst_count + ").pst", FileFormatVersion.Unicode);
                                            personalStorage.RootFolder.AddSubFolder(global_var.chk_folder[j, j + 1]);
                                            targetFolder = personalStorage.RootFolder.GetSubFolder(global_var.chk_folder[j, j + 1]);
                                            // pst_path is pointed at the new file for future size
                                            // checks. Only after that is pst_count increased, so the
                                            // new file and the new path carry the same number.
                                            global_var.pst_path = global_var.output + global_var.output_name + @"\PST\Belvoto_Converted_PST(" + pst_count + ").pst";

                                            pst_count = pst_count + 1;

                                        }
                                    }
                                    // Each attachment is saved under the attachment folder and
                                    // re-attached from disk. A failure on any attachment ends this
                                    // loop silently, and the message is still added with the
                                    // attachments copied so far.
                                    try
                                    {
                                        foreach (Aspose.Email.Mail.Attachment attachment in oMsg.Attachments)
                                        {
                                            // Colons are removed, and Path.GetFileName drops any
                                            // directory part of the attachment name, so a name
                                            // such as "..\notes.txt" is written as notes.txt
                                            // inside the attachment folder.
                                            string attachment_file = System.IO.Path.GetFullPath(attachment_path + System.IO.Path.GetFileName(attachment.Name.Replace(":", "")));
                                            // After resolving to a full path, a name that would
                                            // land outside the attachment folder is skipped rather
                                            // than saved. The prefix comparison ignores case,
                                            // matching Windows path rules.
                                            if (!attachment_file.StartsWith(System.IO.Path.GetFullPath(attachment_path), StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }
                                            attachment.Save(attachment_file);
                                            newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(attachment_file));

                                        }
                                    }
                                    catch
                                    {

                                    }
                            
                                    try
                                    {
                                        // The message goes through disk: it is saved as a Unicode
                                        // MSG under the temp PST folder, read back as a
                                        // MapiMessage and added to targetFolder. The count suffix keeps
                                        // names distinct within a folder, e.g. "Re Plan 2
                                        // final0.msg", then "Re Plan 2 final1.msg" for the next
                                        // item with the same subject.
                                        newMail.Save(temp + "PST\\" + subjectName.ToString() + count + ".msg", SaveOptions.DefaultMsgUnicode);
                                        
                                        targetFolder.AddMessage(MapiMessage.FromFile(temp + "PST\\" + subjectName.ToString() + count + ".msg"));
                                        // Only a successful add raises mail_count and advances
                                        // count. If any step throws, this message is reported and
                                        // skipped, and its subject stem is cleared all the same.
                                        global_var.mail_count = global_var.mail_count + 1;
                                        subjectName.Clear();
                                        count = count + 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        subjectName.Clear();
                                        failed = true;
                                        MessageBox.Show(file.Name + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    }
                                }

                            }



                            else if ((file.Extension == ".meta"))
                            {
                                // Same stop check, trial cap and pause handling as the mail
                                // branch, applied to every .meta item.
                                if (global_var.stop == true)
                                {
                                    break;
                                }
                                if ((global_var.lic == "ZGVtbw") || (global_var.lic == "Expired"))
                                {
                                    if (global_var.mail_count >= 20)
                                    {
                                        break;
                                    }
                                }
                                if (global_var.stop == false)
                                {

                                    while (global_var.pause == true)
                                    {
                                        Application.DoEvents();
                                    }
                                    // Briefcase items come only from a folder named exactly
                                    // Briefcase. The JSON fields are read by key from the
                                    // deserialised object, and an absent key yields null.
                                    if (global_var.chk_folder[j, j + 1] == "Briefcase")
                                    {
                                        filename = file.Name;
                                        string metaText = File.ReadAllText(temp + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[j, j + 1] + "\\" + filename);
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        string subject = json["subject"];
                                        string date = json["date"];
                                        string sender = json["sender"];
                                        string metadata = json["metadata"];
                                        string item_path = json["Path"];
                                        string[] pathParts = item_path.Split('/');

                                        // Only entries whose Path value contains Briefcase become
                                        // items: a message with the sender as both To and From,
                                        // the subject and the file, and no body or date.
                                        if (item_path.Contains("Briefcase") == true)
                                        {
                                            Aspose.Email.Mail.MailMessage newMail = new Aspose.Email.Mail.MailMessage();
                                            newMail.To = sender;
                                            newMail.From = sender;
                                            newMail.Subject = subject;
                                            // The Briefcase file lies beside its .meta under the last
                                            // part of Path ("report.pdf" for "/Briefcase/report.pdf")
                                            // and is attached from there.
                                            try
                                            {
                                                newMail.Attachments.Add(new Aspose.Email.Mail.Attachment(temp + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[j, j + 1] + "\\" + pathParts[pathParts.Length - 1]));
                                            }
                                            catch { }
                                            // Same size-based split as the mail branch, but the
                                            // new file is named with a different fixed prefix, and
                                            // pst_path follows it.
                                            if (global_var.split_size != "")
                                            {
                                                FileInfo pstfile = new FileInfo(global_var.pst_path);

                                                if (global_var.split_size.Contains("MB"))
                                                {
                                                    pst_size = (Convert.ToDouble(pstfile.Length) / (1024 * 1024)).ToString(".00") + " MB";
                                                }
                                                else if (global_var.split_size.Contains("GB"))
                                                {
                                                    pst_size = (Convert.ToDouble(pstfile.Length) / (1024 * 1024 * 1024)).ToString(".00") + " GB";
                                                }
                                                if (Convert.ToDouble(pst_size.Replace(" MB", "").Replace(" GB", "")) >= Convert.ToDouble(global_var.split_size.Replace(" MB", "").Replace(" GB", "")))
                                                {
                                                    personalStorage.Dispose();
                                                    personalStorage = Aspose.Email.Outlook.Pst.PersonalStorage.Create(global_var.output + global_var.output_name + @"\PST\Belvoto(" + pst_count + ").pst", FileFormatVersion.Unicode);
                                                    personalStorage.RootFolder.AddSubFolder(global_var.chk_folder[j, j + 1]);
                                                    targetFolder = personalStorage.RootFolder.GetSubFolder(global_var.chk_folder[j, j + 1]);
                                                    global_var.pst_path = global_var.output + global_var.output_name + @"\PST\Belvoto(" + pst_count + ").pst";
                                                    pst_count = pst_count + 1;

                                                }
                                            }

                                            try
                                            {
                                                // Added through a temporary MSG file exactly as mail
                                                // is. The name is built from the shared subject stem
                                                // and count.
                                                newMail.Save(temp + "PST\\" + subjectName.ToString() + count + ".msg", SaveOptions.DefaultMsgUnicode);
                                                targetFolder.AddMessage(MapiMessage.FromFile(temp + "PST\\" + subjectName.ToString() + count + ".msg"));

                                                global_var.mail_count = global_var.mail_count + 1;
                                                subjectName.Clear();
                                                count = count + 1;
                                            }
                                            catch (Exception ex)
                                            {
                                                failed = true;
                                                MessageBox.Show(file.Name + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            }
                                        }
                                    }

                                    else if (global_var.chk_folder[j, j + 1].Contains("Tasks"))
                                    {
                                        System.IO.Directory.CreateDirectory(temp + "pst_mapitask");
                                        filename = file.Name;
                                        string metaText = File.ReadAllText(temp + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[j, j + 1] + "\\" + filename);
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        string metadata = json["metadata"];
                                        if(metadata.Contains("VALUE=DATE"))
                                        {
                                            string taskSubject = json["subject"];
                                            Regex regex = new Regex("VALUE=DATE");
                                            int dateCount = 0;
                                            string[] dates = new string[50];
                                            // For each VALUE=DATE occurrence, the text from the
                                            // match on is split on colons. The first eight
                                            // characters after the first colon are read as
                                            // YYYYMMDD and rewritten as YYYY-MM-DD for
                                            // Convert.ToDateTime.
                                            foreach (Match match in regex.Matches(metadata))
                                            {
                                                string dateText = metadata.Substring(match.Index);
                                                string[] dateParts = dateText.Split(':');
                                                string compactDate = dateParts[1];
                                                string isoDate = compactDate.Substring(0, 4) + "-" + compactDate.Substring(4, 2) + "-" + compactDate.Substring(6, 2) ;
                                                dates[dateCount] = isoDate;
                                                dateCount = dateCount + 1;
                                            }
                                            // The first parsed date becomes the task start and the
                                            // second the due date. With only one occurrence,
                                            // dates[1] is null and Convert.ToDateTime returns
                                            // DateTime.MinValue.
                                            string startText = dates[0];
                                            string dueText = dates[1];

                                            DateTime startDate = Convert.ToDateTime(startText);
                                            DateTime dueDate = Convert.ToDateTime(dueText);
                                            // The task carries the subject with an empty body, is
                                            // marked assigned and personal, and is stamped with
                                            // the current time. A copy is saved to the temp folder
                                            // as an MSG named after the archive and count, and
                                            // then the task is added to targetFolder.
                                            MapiTask task = new MapiTask(taskSubject, "", startDate, dueDate);
                                            task.History = MapiTaskHistory.Assigned;
                                            task.LastUpdate = System.DateTime.Now;
                                            task.Sensitivity = MapiSensitivity.Personal;
                                            task.EstimatedEffort = 5;
                                            task.Save((temp + global_var.tgz_name + "(" + count + ").msg"), TaskSaveFormat.Msg);
                                            targetFolder.AddMapiMessageItem(task);
                                            global_var.mail_count = global_var.mail_count + 1;
                                            count = count + 1;
                                        }
                                        
                                        

                                    }
                                    else if (isContact == "Contact")
                                    {
                                        filename = file.Name;
                                        string metaText = File.ReadAllText(temp + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[j, j + 1] + "\\" + filename);
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        string metadata = json["metadata"];
                                        string firstName = "";
                                        string lastName = "";
                                        string HomeCity = "";
                                        string HomeCountry = "";
                                        string HomeStreet = "";
                                        string Email = "";
                                        string Mobile = "";
                                        string Company = "";
                                        string Title = "";

                                        // A contact is built only when the metadata contains at
                                        // least one of the listed keys; company or jobTitle alone
                                        // is not enough.
                                        if ((metadata.Contains("firstName")) || (metadata.Contains("lastName")) || (metadata.Contains("homeCity")) || (metadata.Contains("homeCountry")) || (metadata.Contains("homeStreet")) || (metadata.Contains("email")) || (metadata.Contains("mobilePhone")))
                                        {


                                            // Each field uses one scheme: find the key, take the
                                            // text from it on, split on colons and take the second
                                            // piece. That piece is the text after the key's first
                                            // colon, up to the next colon, so it ends with the next
                                            // key's length digits. For firstName a 20-character
                                            // window is tried next, and a missing key leaves the
                                            // name empty.
                                            try
                                            {
                                                int firstNameIndex = metadata.IndexOf("firstName");
                                                string firstNameText = metadata.Substring(firstNameIndex);
                                                string[] firstNameParts = firstNameText.Split(':');
                                                string firstNameValue = firstNameParts[1];
                                                // "[0-9]" strips digits anywhere in the value. The
                                                // "\d+$" pattern used for the address fields strips
                                                // only a trailing run, so "Main St 12" becomes "Main
                                                // St ".
                                                firstName = Regex.Replace(firstNameValue, "[0-9]", "");
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    int firstNameIndex = metadata.IndexOf("firstName");
                                                    string firstNameText = metadata.Substring(firstNameIndex, 20);
                                                    string[] firstNameParts = firstNameText.Split(':');
                                                    string firstNameValue = firstNameParts[1];
                                                    firstName = Regex.Replace(firstNameValue, "[0-9]", "");
                                                }
                                                catch { }
                                            }
                                            try
                                            {
                                                // When the lastName key is missing, IndexOf gives -1,
                                                // Substring throws, and the name stays empty.
                                                int lastNameIndex = metadata.IndexOf("lastName");
                                                string lastNameText = metadata.Substring(lastNameIndex);
                                                string[] lastNameParts = lastNameText.Split(':');
                                                string lastNameValue = lastNameParts[1];
                                                lastName = Regex.Replace(lastNameValue, "[0-9]", "");
                                            }
                                            catch
                                            {
                                            }

                                            // For the address, email, phone, company and title
                                            // fields, a missing key makes the field "Not Available".
                                            int cityIndex = metadata.IndexOf("homeCity");

                                            try
                                            {
                                                string cityText = metadata.Substring(cityIndex);
                                                string[] cityParts = cityText.Split(':');
                                                string cityValue = cityParts[1];
                                                string pattern = "\\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                string result = rgx.Replace(cityValue, replacement);
                                                // Commas in the city value become spaces, so a
                                                // comma-separated value reads as words when the
                                                // address is joined later.
                                                HomeCity = result.Replace(",", " ");
                                            }
                                            catch
                                            {
                                                HomeCity = "Not Available";
                                            }

                                            try
                                            {
                                                int countryIndex = metadata.IndexOf("homeCountry");
                                                string countryText = metadata.Substring(countryIndex);
                                                string[] countryParts = countryText.Split(':');
                                                string countryValue = countryParts[1];
                                                string pattern = "\\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                HomeCountry = rgx.Replace(countryValue, replacement);

                                            }
                                            catch
                                            {
                                                HomeCountry = "Not Available";
                                            }

                                            try
                                            {

                                                int streetIndex = metadata.IndexOf("homeStreet");
                                                // Trailing digits and commas of the street are
                                                // handled as for the city.
                                                string streetText = metadata.Substring(streetIndex);
                                                string[] streetParts = streetText.Split(':');
                                                string streetValue = streetParts[1];
                                                string pattern = "\\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                string result = rgx.Replace(streetValue, replacement);
                                                HomeStreet = result.Replace(",", " ");
                                            }
                                            catch
                                            {
                                                HomeStreet = "Not Available";
                                            }

                                            try
                                            {
                                                int emailIndex = metadata.IndexOf("email");
                                                // The trailing digits, the next key's length, are
                                                // removed from the extracted value.
                                                string emailText = metadata.Substring(emailIndex);
                                                string[] emailParts = emailText.Split(':');
                                                string emailValue = emailParts[1];
                                                Email = Regex.Replace(emailValue, "[0-9]+$", "");
                                            }
                                            catch
                                            {
                                                Email = "Not Available";
                                            }
                                            try
                                            {
                                                int mobileIndex = metadata.IndexOf("mobilePhone");
                                                // The phone keeps its own declared length, the digits
                                                // before the colon, so the next key's length digits
                                                // are cut off and its own digits are kept.
                                                string mobileText = metadata.Substring(mobileIndex);
                                                string[] mobileParts = mobileText.Split(':');
                                                Mobile = mobileParts[1].Substring(0, int.Parse(Regex.Match(mobileParts[0], @"\d+$").Value));
                                            }
                                            catch
                                            {
                                                Mobile = "Not Available";

                                            }
                                            try
                                            {
                                                int companyIndex = metadata.IndexOf("company");
                                                string companyText = metadata.Substring(companyIndex);
                                                string[] companyParts = companyText.Split(':');
                                                string companyValue = companyParts[1];
                                                string pattern = "\\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                Company = rgx.Replace(companyValue, replacement);
                                            }
                                            catch
                                            {
                                                Company = "Not Available";
                                            }

                                            try
                                            {
                                                int jobTitleIndex = metadata.IndexOf("jobTitle");
                                                string jobTitleText = metadata.Substring(jobTitleIndex);
                                                string[] jobTitleParts = jobTitleText.Split(':');
                                                string jobTitleValue = jobTitleParts[1];
                                                string pattern = "\\d+$";
                                                string replacement = "";
                                                Regex rgx = new Regex(pattern);
                                                Title = rgx.Replace(jobTitleValue, replacement);
                                            }
                                            catch
                                            {
                                                Title = "Not Available";
                                            }

                                            // Fields map onto the contact as follows: the display
                                            // name is first and last name joined by a space, and
                                            // the mobile value is stored as the business
                                            // telephone. The home address is city, street and
                                            // country concatenated with no separator.
                                            Aspose.Email.Outlook.MapiContact contact = new Aspose.Email.Outlook.MapiContact();
                                            contact.ProfessionalInfo = new Aspose.Email.Outlook.MapiContactProfessionalPropertySet(Company, Title);
                                            contact.NameInfo.DisplayName = firstName + " " + lastName;
                                            contact.Telephones.BusinessTelephoneNumber = Mobile;
                                            contact.ProfessionalInfo.CompanyName = Company;
                                            contact.ElectronicAddresses.Email1 = Email;
                                            contact.PhysicalAddresses.HomeAddress.Address = HomeCity + HomeStreet + HomeCountry;
                                            // Adds to the root-level folder named after this
                                            // folder. If that add throws, for instance because the
                                            // lookup gave null, fi_contact from the setup step is
                                            // used instead.
                                            targetFolder = personalStorage.RootFolder.GetSubFolder(global_var.chk_folder[j, j + 1]);
                                            try
                                            {
                                                targetFolder.AddMapiMessageItem(contact);
                                            }
                                            catch
                                            {
                                                fi_contact.AddMapiMessageItem(contact);
                                            }
                                            
                                        }
                                        // count advances for every contact .meta file, whether or
                                        // not a contact was added.
                                        count = count + 1;
                                    }
                                    else if (isCalendar == "Cal")
                                    {

                                        filename = file.Name;
                                        // The calendar entry is read from the JSON object by key;
                                        // subject and metadata drive what follows.
                                        string metaText = File.ReadAllText(temp + "BelvotoZimbraExport\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[j, j + 1].Trim() + "\\" + filename);
                                        dynamic json = JsonConvert.DeserializeObject(metaText);
                                        string subject = json["subject"];
                                        string sender = json["sender"];
                                        string date = json["date"];
                                        string metadata = json["metadata"];
                                        // Only metadata containing TZID in any letter case is
                                        // processed, but the regex below searches for the
                                        // upper-case form only.
                                        if (metadata.ToUpper().Contains("TZID"))
                                        {
                                            Regex regex = new Regex("TZID");
                                            int timeCount = 0;
                                            string[] times = new string[50];
                                            string endText, startText, tzidPart;
                                            DateTime endTime, startTime;

                                            
                                            // Each TZID occurrence yields one date-time. The text
                                            // after the first colon is read as YYYYMMDDTHHMMSS,
                                            // rearranged into "YYYY-MM-DD T HH:MM:SS", and the
                                            // letter T is removed. A failing occurrence is skipped
                                            // by its own try, so times holds only successful
                                            // parses, in order.
                                            foreach (Match match in regex.Matches(metadata))
                                            {
                                                try
                                                {
                                                    tzidPart = metadata.Substring(match.Index);
                                                    string[] timeParts = tzidPart.Split(':');
                                                    string compactTime = timeParts[1];
                                                    string spacedTime = compactTime.Substring(0, 4) + "-" + compactTime.Substring(4, 2) + "-" + compactTime.Substring(6, 2) + " " + compactTime.Substring(8, 1) + " " + compactTime.Substring(9, 2) + ":"
                                                        + compactTime.Substring(11, 2) + ":" + compactTime.Substring(13, 2);
                                                    string timeText = spacedTime.Replace("T", "");
                                                    times[timeCount] = timeText;
                                                    timeCount = timeCount + 1;
                                                }

                                                catch
                                                {
                                                }
                                            }
                                            // The first two stored values become the entry's two
                                            // times. A missing value passes null to
                                            // Convert.ToDateTime, which gives DateTime.MinValue.
                                            endText = times[0];
                                            endTime = Convert.ToDateTime(endText);
                                            startText = times[1];
                                            startTime = Convert.ToDateTime(startText);

                                            string description = "";
                                            // Without a desc key in the metadata, the entry has an
                                            // empty description. With one, the text from it on
                                            // supplies the text after its first colon, or null when
                                            // that text contains <html>.
                                            if (metadata.Contains("desc"))
                                            {
                                                
                                                    int descIndex = metadata.IndexOf("desc");
                                                    string descText = metadata.Substring(descIndex);
                                                if (descText.Contains("<html>"))
                                                {
                                                    description = null;
                                                }
                                                else { 
                                                    string[] descParts = descText.Split(':');
                                                description = descParts[1];
                                                
                                                }
                                            }


                                                // The target is again the root-level folder with
                                                // this folder's name. When adding there throws, the
                                                // appointment folder kept in fi_subcal during setup
                                                // is used.
                                                targetFolder = personalStorage.RootFolder.GetSubFolder(global_var.chk_folder[j, j + 1]);
                                                MapiCalendar calendarItem = new MapiCalendar("", subject, description, startTime, endTime);
                                                   
                                                    try
                                                    {
                                                        targetFolder.AddMapiMessageItem(calendarItem);
                                                    }
                                                    catch
                                                    {
                                                        fi_subcal.AddMapiMessageItem(calendarItem);
                                                    }

                                            }
                                    }
                                }
                                // Every .meta file that reaches this point raises mail_count and
                                // counts toward the trial cap, whichever branch handled it.
                                global_var.mail_count = global_var.mail_count + 1;


                            }
                            else if ((file.Extension == ".ics"))
                            {
                                // .ics files are subject to the trial cap, but stop and pause are
                                // not checked in this branch.
                                if ((global_var.lic == "ZGVtbw") || (global_var.lic == "Expired"))
                                {
                                    if (global_var.mail_count >= 20)
                                    {
                                        break;
                                    }
                                }
                                filename = file.Name;
                                // The library's Appointment type parses the iCalendar file. Its
                                // summary, location, description, start and end are copied into a
                                // MapiCalendar.
                                Aspose.Email.Mail.Appointment appointment = Aspose.Email.Mail.Appointment.Load(temp + "BelvotoZimbraExport\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[j, j + 1].Trim() + "\\" + filename);
                                
                                string subject = appointment.Summary;
                                string location = appointment.Location;
                                string description = appointment.Description;
                                DateTime startTime = appointment.StartDate;
                                DateTime endTime = appointment.EndDate;

                                // Every .ics item goes into the root-level folder named Calendars,
                                // whichever selected folder it came from, created on first use.
                                targetFolder = personalStorage.CreatePredefinedFolder("Calendars", Aspose.Email.Outlook.Pst.StandardIpmFolder.Appointments);
                                MapiCalendar calendarItem = new MapiCalendar(location, subject, description, startTime, endTime);
                                targetFolder.AddMapiMessageItem(calendarItem);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        failed = true;
                        MessageBox.Show(global_var.chk_folder[j, j + 1] + " could not be fully converted: " + e.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // Disposing writes out and closes the last open PST. The completion message
                // follows only when no folder or item failed, also when the run was stopped.
                personalStorage.Dispose();
                if (!failed)
                    MessageBox.Show("Conversion Done Successfully!" + Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Resets the shared item counter and clears frmclose, so the globals start from
                // the same values on another run.
                global_var.mail_count = 0;
                global_var.frmclose = false;

            }
        }
    }




}
