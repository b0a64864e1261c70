/*
 * Converts extracted archive folders into Notes databases through a Domino COM session.
 * nsf_contact creates one contacts database from the personal address book template, then walks
 * each selected row's extraction folder and scrapes name, address, phone, company and title values
 * out of the metadata text of contact .meta files into new documents. separate_nsf_convertion
 * loads each .eml with Aspose.Email, renders it to an HTML file, streams that HTML into a new
 * message document and embeds its attachments, opening a numbered database whenever the current
 * file reaches the split size. Both methods share state through global_var: the selection table
 * chk_folder with its row count pos, the stop and pause flags they check before each item, and the
 * counters mail_count and total_count.
 */
using System;
using System.Linq;
using Aspose.Email;

namespace ZimbraExpoprtnw
{
    partial class Conversion
    {
        /// <summary>
        /// Builds a single contacts.nsf under the output NSF folder and fills it from every
        /// selected row whose folder name contains "Contacts", filing each new document into a
        /// Notes folder named after the source folder.
        /// </summary>
        public static void nsf_contact()
        {
            // The Aspose licence file is loaded from the working directory before any work, even
            // though this method only reads JSON and text.
            Aspose.Email.License license = new Aspose.Email.License();
            license.SetLicense("Aspose.Email.lic");
            // A stop requested before the call skips everything, so no database is created.
            if (global_var.stop == false)
            {
                string path = System.IO.Path.GetTempPath();

                int row = 0;

                // CreateDirectory does nothing if the folder already exists, so repeated runs
                // reuse the same output folder.
                System.IO.Directory.CreateDirectory(global_var.output + global_var.output_name + "\\NSF");

                System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + "\\TGZ_NSF_Attachments");

                string finalPath = global_var.output + global_var.output_name + "\\NSF\\";
                // One session serves the whole method, and every database and document below is
                // opened through it.
                Domino.NotesSession session = new Domino.NotesSession();
                session.Initialize("");
                Domino.NotesDatabase database;
                Domino.NotesDbDirectory notesDir = null;
                database = null;
                Domino.NotesDatabase template = null;

                notesDir = session.GetDbDirectory("");
                // The contacts database is always built from the pernames.ntf template found
                // through the local database directory; there is no fallback template here.
                template = notesDir.OpenDatabase("pernames.ntf", true);
                // An empty server name makes the database local; the true argument makes it
                // inherit design changes from the template, and 0 sets no size limit.
                // A contacts.nsf left by an earlier run into the same folder is opened and added to.
                database = System.IO.File.Exists(finalPath + "contacts.nsf") ? notesDir.OpenDatabase(finalPath + "contacts.nsf", true) : template.CreateFromTemplate("", (finalPath + "contacts.nsf"), true, 0);

                string db_new_path = finalPath + "contacts.nsf";

                database.Title = "BelvoTo";
                // The Default entry of the access list is set to reader before the database is
                // opened again by its file path.
                database.GrantAccess("Default", Domino.ACLLEVEL.ACLLEVEL_READER);

                // The handle returned by CreateFromTemplate is replaced with a fresh open of the
                // same file, and every document below is created through this second handle.
                database = notesDir.OpenDatabase(db_new_path, true);

                global_var.total_count = 0;

                int metaFileCount = 0;

                row = 0;
                // Rows 0 through pos-1 of chk_folder are read along the diagonal: [row,row] holds the
                // archive path, whose file name without extension names the extraction subfolder,
                // and [row,row+1] holds the mail folder name inside it.
                while (row < global_var.pos)
                {
                    // Any exception in a row abandons the rest of that row's files; the catch
                    // shows it in an error box and row++ below still moves on to the next row.
                    try
                    {
                        if (global_var.stop == true)
                        { break; }

                        global_var.tgz_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[row, row]);
                        global_var.mail_count = 0;
                        // mail_count is reset for every row, so the 20-item limit below applies to
                        // each folder separately rather than to the whole run.
                        global_var.total_count = 0;
                        global_var.chk_folder_name = global_var.chk_folder[row, row];

                        global_var.tgz_folder_name = global_var.chk_folder[row, row + 1];
                        // The source folder is built as temp path + extraction folder + archive
                        // name + folder name, the same layout the message converter reads from.
                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(path + "BelvotoZimbraExport\\" + global_var.tgz_name + "\\" + global_var.chk_folder[row, row + 1] + "\\");


                        // total_count counts .eml, .meta and .ics files together, but the loop
                        // below acts only on .meta files, so it can be larger than the number of
                        // contacts written.
                        System.IO.FileInfo[] files = (from f in di.GetFiles("*.eml").Union(di.GetFiles("*.meta")).Union(di.GetFiles("*.ics")) select f).ToArray();
                        global_var.total_count = (from f in di.GetFiles("*.eml").Union(di.GetFiles("*.meta")).Union(di.GetFiles("*.ics")) select f).ToArray().Length;

                        foreach (System.IO.FileInfo fileInfo in files)
                        {
                            if (fileInfo.Extension == ".meta")
                            {
                                // Only folders whose name contains "Contacts" are treated as
                                // contact sources; .meta files in any other folder are skipped.
                                if (global_var.chk_folder[row,row + 1].Contains("Contacts"))
                                {
                                    // The break leaves the file loop, which ends this row; the
                                    // outer loop then checks stop again and breaks too.
                                    if (global_var.stop == true)
                                    { break; }

                                    // When global_var.lic holds either of these two values, the
                                    // row stops after 20 contacts have been written.
                                    if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                    {
                                        if (global_var.mail_count >= 20)
                                        { break; }
                                    }

                                    if (global_var.stop == false)
                                    {
                                        // The loop pumps Windows messages while paused so the form
                                        // stays responsive and can clear the flag; it spins
                                        // without sleeping.
                                        while (global_var.pause == true)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }

                                        string fileName = fileInfo.Name;
                                        // Each .meta file is parsed as JSON into a dynamic object,
                                        // so a missing key or a non-string value only fails when
                                        // it is read below.
                                        dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(System.IO.File.ReadAllText(path + "BelvotoZimbraExport\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[row, row + 1].Trim() + "\\" + fileName));
                                        string subject = json["subject"];

                                        string sender = json["sender"];

                                        string datestring = json["date"];

                                        // Every contact field is scraped from this single metadata
                                        // string by text search, not by JSON parsing.
                                        string metadata = json["metadata"];

                                        string firstName = "";
                                        string lastName = "";
                                        string City = "";
                                        string Country = "";
                                        string StreetAddress = "";
                                        string email = "";
                                        string mobilePhone = "";
                                        string company = "";
                                        string jobTitle = "";

                                        // The extraction runs only if at least one of these keys
                                        // appears; otherwise no document is created, but metaFileCount
                                        // is still incremented.
                                        if (metadata.Contains("firstName") || metadata.Contains("lastName") || metadata.Contains("homeCity") || metadata.Contains("homeCountry") || metadata.Contains("homeStreet") || metadata.Contains("email") || metadata.Contains("mobilePhone"))
                                        {

                                            try
                                            {
                                                // The text from the key to the end is taken; if the
                                                // slice holds no colon and firstNameParts[1] throws, the catch
                                                // retries with a fixed 20-character slice. If
                                                // "firstName" is missing, IndexOf returns -1 and
                                                // both attempts throw, leaving the first name empty.
                                                int firstNameIndex = metadata.IndexOf("firstName");
                                                var firstNameText = metadata.Substring(firstNameIndex);
                                                string[] firstNameParts = firstNameText.Split(':');
                                                var firstNameValue = firstNameParts[1];
                                                // firstNameParts[1] is the text between the first and second
                                                // colon of the slice, so it can carry the start of
                                                // the next key; every digit is removed from it.
                                                firstName = System.Text.RegularExpressions.Regex.Replace(firstNameValue, "[0-9]", "");
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    int firstNameIndex = metadata.IndexOf("firstName");
                                                    var firstNameText = metadata.Substring(firstNameIndex, 20);
                                                    string[] firstNameParts = firstNameText.Split(':');
                                                    var firstNameValue = firstNameParts[1];
                                                    firstName = System.Text.RegularExpressions.Regex.Replace(firstNameValue, "[0-9]", "");
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            try
                                            {
                                                // A lastName failure leaves it empty rather than
                                                // "Not Available", unlike the fields below.
                                                int lastNameIndex = metadata.IndexOf("lastName");
                                                var lastNameText = metadata.Substring(lastNameIndex);
                                                string[] lastNameParts = lastNameText.Split(':');
                                                var lastNameValue = lastNameParts[1];
                                                lastName = System.Text.RegularExpressions.Regex.Replace(lastNameValue, "[0-9]", "");
                                            }
                                            catch
                                            {
                                            }

                                            int cityIndex = metadata.IndexOf("homeCity");
                                            try
                                            {
                                                // The slice again runs to the end of the text.
                                                // "\d+$" removes only trailing digits, and commas
                                                // become spaces; for example a city value of
                                                // "Leeds,12" gives "Leeds 12" and then "Leeds " once
                                                // the trailing digits are gone.
                                                City = metadata.Substring(cityIndex);
                                                string[] cityParts = City.Split(':');
                                                var cityValue = cityParts[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                string result = rgx.Replace(cityValue, replacement);
                                                City = result.Replace(",", " ");
                                            }
                                            catch
                                            {
                                                // A missing key or a short slice leaves the text
                                                // "Not Available" in the field instead of an empty
                                                // value.
                                                City = "Not Available";
                                            }

                                            try
                                            {
                                                int countryIndex = metadata.IndexOf("homeCountry");
                                                var countryText = metadata.Substring(countryIndex);
                                                string[] countryParts = countryText.Split(':');
                                                var countryValue = countryParts[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                string result = rgx.Replace(countryValue, replacement);
                                                Country = result;
                                            }
                                            catch
                                            {
                                                Country = "Not Available";
                                            }

                                            try
                                            {
                                                int streetIndex = metadata.IndexOf("homeStreet");
                                                // Street, company and job title each take the text
                                                // from their key to the end.
                                                var streetText = metadata.Substring(streetIndex);
                                                string[] streetParts = streetText.Split(':');
                                                var streetValue = streetParts[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                string result = rgx.Replace(streetValue, replacement);
                                                StreetAddress = result.Replace(",", " ");
                                            }
                                            catch
                                            {
                                                StreetAddress = "Not Available";
                                            }

                                            try
                                            {
                                                int emailIndex = metadata.IndexOf("email");
                                                var emailText = metadata.Substring(emailIndex);
                                                string[] emailParts = emailText.Split(':');
                                                var emailValue = emailParts[1];
                                                // Only the trailing digits, the next key's length,
                                                // are stripped from the email value, so digits
                                                // inside the address stay.
                                                email = System.Text.RegularExpressions.Regex.Replace(emailValue, "[0-9]+$", "");
                                            }
                                            catch
                                            {
                                                email = "Not Available";
                                            }

                                            try
                                            {
                                                int mobileIndex = metadata.IndexOf("mobilePhone");
                                                // The phone value keeps its digits: the piece after
                                                // the first ':' is cut to the length declared by the
                                                // digits just before that colon.
                                                var mobileText = metadata.Substring(mobileIndex);
                                                string[] mobileParts = mobileText.Split(':');
                                                mobilePhone = mobileParts[1].Substring(0, int.Parse(System.Text.RegularExpressions.Regex.Match(mobileParts[0], @"\d+$").Value));
                                            }
                                            catch
                                            {
                                                mobilePhone = "Not Available";
                                            }

                                            try
                                            {
                                                int companyIndex = metadata.IndexOf("company");
                                                var companyText = metadata.Substring(companyIndex);
                                                string[] companyParts = companyText.Split(':');
                                                var companyValue = companyParts[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                string result = rgx.Replace(companyValue, replacement);
                                                company = result;
                                            }
                                            catch
                                            {
                                                company = "Not Available";
                                            }

                                            try
                                            {
                                                int jobTitleIndex = metadata.IndexOf("jobTitle");
                                                var jobTitleText = metadata.Substring(jobTitleIndex);
                                                string[] jobTitleParts = jobTitleText.Split(':');
                                                var jobTitleValue = jobTitleParts[1];
                                                string pattern = @"\d+$";
                                                string replacement = "";
                                                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                string result = rgx.Replace(jobTitleValue, replacement);
                                                jobTitle = result;
                                            }
                                            catch
                                            {
                                                jobTitle = "Not Available";
                                            }


                                            session.CreateStream();
                                            // Each contact becomes one new document in the
                                            // reopened contacts database.
                                            Domino.NotesDocument document = database.CreateDocument();

                                            Domino.NotesMIMEEntity mimeEntity;
                                            Domino.NotesMIMEHeader mimeHeader;

                                            // The contact values are written as headers on a MIME
                                            // entity named Body, not as separate document items.
                                            mimeEntity = document.CreateMIMEEntity("Body");

                                            mimeHeader = mimeEntity.CreateHeader("FirstName");
                                            mimeHeader.SetHeaderVal(firstName);

                                            mimeHeader = mimeEntity.CreateHeader("LastName");
                                            mimeHeader.SetHeaderVal(lastName);

                                            mimeHeader = mimeEntity.CreateHeader("JobTitle");
                                            mimeHeader.SetHeaderVal(jobTitle);

                                            mimeHeader = mimeEntity.CreateHeader("CompanyName");
                                            mimeHeader.SetHeaderVal(company);

                                            // The mobile phone value is written under the
                                            // PersPager header name.
                                            mimeHeader = mimeEntity.CreateHeader("PersPager");
                                            mimeHeader.SetHeaderVal(mobilePhone);

                                            mimeHeader = mimeEntity.CreateHeader("MailAddress");
                                            mimeHeader.SetHeaderVal(email);

                                            mimeHeader = mimeEntity.CreateHeader("StreetAddress");
                                            mimeHeader.SetHeaderVal(StreetAddress);

                                            mimeHeader = mimeEntity.CreateHeader("Country");
                                            mimeHeader.SetHeaderVal(Country);

                                            mimeHeader = mimeEntity.CreateHeader("City");
                                            mimeHeader.SetHeaderVal(City);

                                            // Save(true, true, false) forces the save and does not
                                            // mark the document read.
                                            document.Save(true, true, false);

                                            // The true argument makes Notes create the folder if
                                            // it does not exist yet, so each source folder name
                                            // becomes a folder in the database.
                                            document.PutInFolder(global_var.chk_folder[row, row + 1], true);

                                            // mail_count counts only documents that reached this
                                            // point and drives the 20-item limit above.
                                            global_var.mail_count = global_var.mail_count + 1;

                                        }
                                        // metaFileCount counts every .meta file that passed the stop
                                        // check, whether or not a document was created.
                                        metaFileCount = metaFileCount + 1;
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(global_var.chk_folder[row, row + 1] + " could not be fully converted: " + ex.Message, "ZIMBRA Export", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    row++;
                }
                // The counter is cleared after all rows so the next conversion starts from zero.
                global_var.mail_count = 0;
            }
        }


        /// <summary>
        /// Converts the .eml files of each selected row into Notes message documents, starting a
        /// new database when the archive changes and a numbered one when the split size is reached,
        /// then reports completion.
        /// </summary>
        public static void separate_nsf_convertion()
        {
            Aspose.Email.License license = new Aspose.Email.License();
            license.SetLicense("Aspose.Email.lic");
            if (global_var.stop == false)
            {
                int row = 0;

                string nsfSize = "";
                string path = System.IO.Path.GetTempPath();
                Domino.NotesDatabase database;
                database = null;
                Domino.NotesDatabase template = null;
                bool failed = false;

                // split_counter numbers the extra databases, starting at 1 for the first split;
                // it runs across the whole method, as the archive's database carries over to its
                // later rows.
                int split_counter = 0;

                // Clearing tgz_path makes sure the first row always creates or opens a database.
                global_var.tgz_path = "";
                System.IO.Directory.CreateDirectory(global_var.output + global_var.output_name + "\\NSF");

                row = 0;
                // Each pass handles one row of chk_folder, read as in nsf_contact: [row,row] is the
                // archive path and [row,row+1] the folder inside it.
                while (row < global_var.pos)
                {
                    // An exception anywhere in a row, including template or file failures, is
                    // shown in an error box and the loop moves on to the next row.
                    try
                    {
                        if (global_var.stop == true)
                        { break; }

                        global_var.chk_folder_name = global_var.chk_folder[row,row];
                        global_var.tgz_folder_name = global_var.chk_folder[row,row + 1];

                        global_var.tgz_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[row, row]);

                        System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + "\\TGZ_NSF_Attachments");
                        string tempPath = System.IO.Path.GetTempPath() + "\\TGZ_NSF_Attachments\\";
                        string finalPath = global_var.output + global_var.output_name + "\\NSF\\";
                        // A new Notes session and database directory are created on every row, while
                        // the database of the archive carries over to its later rows.
                        Domino.NotesSession session = new Domino.NotesSession();
                        session.Initialize("");
                        Domino.NotesDbDirectory notesDir = null;

                        notesDir = session.GetDbDirectory("");

                        // A database is created only when this row's archive path differs from the
                        // one stored in tgz_path by the previous row.
                        if(global_var.tgz_path != global_var.chk_folder[row,row])
                        {
                            global_var.total_count = 0;

                            try
                            {
                                // Mail templates are tried from the newest name down to the
                                // oldest; the first one that opens is used, and if none opens a
                                // message box is shown and template stays null.
                                template = notesDir.OpenDatabase("mail9.ntf", true);
                            }
                            catch
                            {
                                try
                                {
                                    template = notesDir.OpenDatabase("mail85.ntf", true);
                                }
                                catch
                                {
                                    try
                                    {
                                        template = notesDir.OpenDatabase("mail8.ntf", true);
                                    }
                                    catch
                                    {
                                        try
                                        {
                                            template = notesDir.OpenDatabase("mail7.ntf", true);
                                        }
                                        catch
                                        {
                                            try
                                            {
                                                template = notesDir.OpenDatabase("mail65.ntf", true);
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    template = notesDir.OpenDatabase("mail6.ntf", true);
                                                }
                                                catch
                                                {
                                                    try
                                                    {
                                                        template = notesDir.OpenDatabase("mail5.ntf", true);
                                                    }
                                                    catch
                                                    {
                                                        try
                                                        {
                                                            template = notesDir.OpenDatabase("mail45.ntf", true);
                                                        }
                                                        catch
                                                        {
                                                            try
                                                            {
                                                                template = notesDir.OpenDatabase("mail4.ntf", true);
                                                            }
                                                            catch
                                                            {
                                                                System.Windows.Forms.MessageBox.Show("Lotus Notes is not properly configured or installed !!", "MBOX Export", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                                            }

                                                        }

                                                    }

                                                }

                                            }

                                        }

                                    }

                                }

                            }

                            // The counters are reset only when a new database is created, so the
                            // 20-item limit counts all messages written since then.
                            global_var.mail_count = 0;

                            global_var.total_count = 0;

                            // The database is named after the archive file and built from the
                            // chosen template, local, inheriting design, with no size limit; one
                            // left by an earlier run into the same folder is opened and added to.
                            database = System.IO.File.Exists(finalPath + global_var.tgz_name + ".nsf") ? notesDir.OpenDatabase(finalPath + global_var.tgz_name + ".nsf", true) : template.CreateFromTemplate("", (finalPath + global_var.tgz_name + ".nsf"), true, 0);

                            // nsf_path records the file that the split-size check measures; it is
                            // updated whenever a numbered database is created.
                            global_var.nsf_path = (finalPath + global_var.tgz_name + ".nsf");

                            database.Title = "BelvoTo";
                            database.GrantAccess("Default", Domino.ACLLEVEL.ACLLEVEL_READER);

                            // As in nsf_contact, documents are written through a fresh open of the
                            // file rather than the handle returned by CreateFromTemplate.
                            database = notesDir.OpenDatabase(global_var.nsf_path, true);
                        }
                        



                        // Storing the archive path here lets the next row skip database creation
                        // when it comes from the same archive.
                        global_var.tgz_path = global_var.chk_folder[row, row];

                        System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(path + "BelvotoZimbraExport\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[row, row + 1].Trim() + "\\");

                        int count_inner = 0;
                        System.Text.StringBuilder newFileName = new System.Text.StringBuilder();

                        // Only .eml files are converted here, and total_count is set to their
                        // number in this folder.
                        System.IO.FileInfo[] files = di.GetFiles("*.eml");
                        global_var.total_count = di.GetFiles("*.eml").Length;

                        string fileName = "";
                        foreach (System.IO.FileInfo fileInfo in files)
                        {
                            

                            if (global_var.stop == true)
                            { break; }

                            // When global_var.lic holds either of these two values, the loop stops
                            // once 20 messages have been written since the counters were last
                            // reset.
                            if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                            {
                                if (global_var.mail_count >= 20)
                                 { break; }
                            }

                            if (global_var.stop == false)
                            {
                                // While paused, the loop pumps Windows messages so the form can
                                // clear the flag or set stop.
                                while(global_var.pause == true)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }

                                fileName = fileInfo.Name;

                                // Load an existing Email Message
                                Aspose.Email.Mail.MailMessage msg = Aspose.Email.Mail.MailMessage.Load(path + "BelvotoZimbraExport\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[row, row + 1] + "\\" + fileName);

                                Aspose.Email.Mail.MailAddress from_address = msg.From;

                                string subject = msg.Subject;


                                // The file name for the HTML copy keeps only ASCII letters,
                                // digits, '.', '_', '-' and spaces from the subject; for example
                                // "Re: Q3 plan!" gives "Re Q3 plan".
                                foreach (char c in msg.Subject)
                                {
                                    if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c == '.' || c == '_' || c == ' ' || c == '-'))
                                    {
                                        newFileName.Append(c);
                                    }
                                }

                                // An empty split_size turns splitting off; otherwise its text must
                                // end in " MB" or " GB", because that suffix is removed before the
                                // numbers are compared.
                                if (global_var.split_size != "")
                                {
                                    // The size of the current database file is read from disk
                                    // before every message, so the split happens on the first
                                    // message after the file crosses the limit.
                                    System.IO.FileInfo nsfFile = new System.IO.FileInfo(global_var.nsf_path);

                                    if (global_var.split_size.Contains("MB"))
                                    {
                                        // Bytes are converted to megabytes with two decimals; a
                                        // file of 524,288,000 bytes gives "500.00 MB".
                                        nsfSize = ((Convert.ToDouble(nsfFile.Length) / 1048576.0).ToString(".00") + " MB");
                                    }
                                    else if (global_var.split_size.Contains("GB"))
                                    {
                                        nsfSize = ((Convert.ToDouble(nsfFile.Length) / 1073741824.0).ToString(".00") + " GB");
                                    }
                                    // Both sides are compared as plain numbers after their units
                                    // are removed; with the file at 500.00 and split_size "500
                                    // MB", 500 >= 500 is true and a new database is created.
                                    if ((Convert.ToDouble(nsfSize.Replace(" MB", "").Replace(" GB", ""))) >= (Convert.ToDouble(global_var.split_size.Replace(" MB", "").Replace(" GB", ""))))
                                    {
                                        split_counter++;

                                        // Extra databases are named archive(1).nsf, archive(2).nsf
                                        // and so on, created from the same template.
                                        database = System.IO.File.Exists(finalPath + global_var.tgz_name + "(" + split_counter + ").nsf") ? notesDir.OpenDatabase(finalPath + global_var.tgz_name + "(" + split_counter + ").nsf", true) : template.CreateFromTemplate("", finalPath + global_var.tgz_name + "(" + split_counter + ").nsf", true, 0);
                                        database.Title = "BelvoTo";
                                        database.GrantAccess("Default", Domino.ACLLEVEL.ACLLEVEL_READER);
                                        // After a split, nsf_path points to the new file, so the
                                        // next size check measures it instead of the full one.
                                        global_var.nsf_path = finalPath + global_var.tgz_name + "(" + split_counter + ").nsf";
                                    }
                                }

                                // HTML copies go to a separate folder tree under the temp path,
                                // following the same archive and folder layout as the source.
                                System.IO.Directory.CreateDirectory(path + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + "\\" + global_var.chk_folder[row, row + 1]);

                                // count_inner is appended to the cleaned subject so messages with
                                // the same subject get different file names, for example "Re Q3
                                // plan0.html" and "Re Q3 plan1.html".
                                msg.Save(path + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + "\\" + global_var.chk_folder[row, row + 1] + "\\" + newFileName.ToString()+count_inner + ".html", Aspose.Email.Mail.SaveOptions.DefaultHtml);

                                Domino.NotesStream stream = session.CreateStream();
                                
                                Domino.NotesDocument document = database.CreateDocument();

                                // Setting Form to Message makes the document use the mail
                                // template's message form.
                                document.ReplaceItemValue("Form", "Message");

                                Domino.NotesMIMEEntity mimeEntity;
                                Domino.NotesMIMEHeader mimeHeader;

                                // Subject, SendTo and From are written as headers on the Body MIME
                                // entity, while PostedDate is set as an ordinary item.
                                mimeEntity = document.CreateMIMEEntity("Body");
                                mimeHeader = mimeEntity.CreateHeader("Subject");
                                mimeHeader.SetHeaderVal(subject);

                                mimeHeader = mimeEntity.CreateHeader("SendTo");
                                // The recipient collection is written as text using its ToString
                                // form.
                                mimeHeader.SetHeaderVal((msg.To).ToString());

                                mimeHeader = mimeEntity.CreateHeader("From");
                                mimeHeader.SetHeaderVal((from_address).ToString());

                                document.ReplaceItemValue("PostedDate",msg.Date);

                                // The stream reads back the HTML file saved just above, so the
                                // Save call must finish before this line.
                                stream.Open((path + "BelvotoZimbraExportHTML\\" + global_var.tgz_name + "\\" + global_var.chk_folder[row, row + 1] + "\\" + newFileName.ToString()+count_inner + ".html"), "");

                                // The default value of the encoding enum is passed to
                                // SetContentFromText.
                                Domino.MIME_ENCODING encoding = default(Domino.MIME_ENCODING);

                                // The stream contents become the body of the MIME entity, marked
                                // as UTF-8 HTML.
                                mimeEntity.SetContentFromText(stream, "text/HTML;charset=UTF-8", encoding);

                                session.ConvertMime = true;


                                // Attachment errors are caught here on their own, so a failed
                                // attachment drops the attachments after it but the message is
                                // still saved.
                                try
                                {
                                    // Every attachment of the message is embedded in one rich text
                                    // item named Attachment.
                                    Domino.NotesRichTextItem item = document.CreateRichTextItem("Attachment");
                                    foreach (var data in msg.Attachments)
                                    {
                                        // Colons are removed and GetFileName drops any folder part
                                        // of the name, so each attachment is written straight into
                                        // the temp attachment folder; files with the same name
                                        // overwrite each other.
                                        string atcPath = System.IO.Path.GetFullPath(tempPath + System.IO.Path.GetFileName(data.Name.Replace(":", "")));
                                        // An attachment is skipped if its resolved path does not
                                        // sit directly inside the temp attachment folder.
                                        if (!string.Equals(System.IO.Path.GetDirectoryName(atcPath), System.IO.Path.GetFullPath(tempPath).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                                        {
                                            continue;
                                        }
                                        // The attachment must exist on disk before EmbedObject can
                                        // read it from that path.
                                        data.Save(atcPath);
                                        item.EmbedObject(Domino.EMBED_TYPE.EMBED_ATTACHMENT, "", atcPath, "Attachment");
                                    }
                                }
                                catch
                            {

                            }

                                // The document is saved with force on, and the false argument does
                                // not mark it read.
                                document.Save(true, true, false);

                            // Passing true creates the Notes folder named after the source folder
                            // when it does not exist yet.
                            document.PutInFolder(global_var.chk_folder[row, row + 1], true);
                            global_var.mail_count = global_var.mail_count + 1;

                            // The builder is shared by all messages in the folder, so it must be
                            // cleared here or the next file name would start with this subject.
                            newFileName.Clear();
                        count_inner++;
                            // Closing the stream releases the HTML file once the document has been
                            // saved.
                            stream.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                {
                    failed = true;
                    System.Windows.Forms.MessageBox.Show(global_var.chk_folder[row, row + 1] + " could not be fully converted: " + ex.Message, "ZIMBRA Export", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                    row++;
                }
                // The completion message is shown after the loop unless a row failed; it is
                // shown even if attachments were skipped by the empty catch or the run was stopped.
                if (!failed)
                {
                    System.Windows.Forms.MessageBox.Show("Conversion Done Successfully!" + System.Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
                global_var.mail_count = 0;
                // frmclose is set to false once the run is over and the counter has been cleared.
                global_var.frmclose = false;
            }
        }
    }
}
