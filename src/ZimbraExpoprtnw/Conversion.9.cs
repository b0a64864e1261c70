/*
 * Converts backup folders already unpacked under the temp path into output files: csv_conversion
 * turns JSON .meta contact records into one CSV per folder, and calender_conversion turns .ics
 * files and TZID-bearing .meta records into separate ICS appointments. Both walk the first
 * global_var.pos rows of global_var.chk_folder and build input and output paths from those entries
 * and the output root and name. Between records they poll global_var.stop, pause and lic, so the
 * UI can stop, pause or cap a run. Both reset mail_count and frmclose when done, then blank
 * convert_format2, so the caller must set the format again before each call.
 */
using Aspose.Email;
using Aspose.Email.Mail;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace ZimbraExpoprtnw
{
    internal partial class Conversion
    {
        /// <summary>
        /// Writes one CSV per selected folder, but only when convert_format2 is CSV or PSTNAMES and
        /// chk_file_extnsn is META; otherwise it does nothing except show the completion message
        /// and clear state. Cell [i, i] holds the archive path, whose name without extension names
        /// both the temp source folder and the output subfolder. Cell [i, i + 1] names the mail
        /// folder inside it and also becomes the CSV file name.
        /// </summary>
        public static void csv_conversion()
        {
            // The licence is set on every call, before any other work in this method.
            Aspose.Email.License license = new Aspose.Email.License();
            license.SetLicense("Aspose.Email.lic");

            // If stop is already set on entry, the whole body and the completion message are
            // skipped, but convert_format2 is still cleared below.
            if (global_var.stop == false)
            {
                bool failed = false; int i = 0;
                try
                {
                    string temp = Path.GetTempPath();
                    if ((global_var.convert_format2 == "CSV" || global_var.convert_format2 == "PSTNAMES"))
                    {
                        if (global_var.chk_file_extnsn == "META")
                        {
                            // One pass per selected row, reading only the diagonal cell [i, i] and
                            // the cell just right of it, [i, i + 1].
                            for (i = 0; i < global_var.pos; i++)
                            {
                                if (global_var.stop == true)
                                {
                                    break;
                                }



                                // Archive path without its extension; the same value goes to
                                // tgz_name so other code can read which archive is being
                                // processed.
                                string convert_folder_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[i, i]);
                                global_var.tgz_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[i, i]);
                                global_var.chk_folder_name = global_var.chk_folder[i, i];
                                // CreateDirectory also creates any missing parents and does
                                // nothing if the folder exists, so re-running into the same output
                                // location needs no cleanup first.
                                DirectoryInfo df = Directory.CreateDirectory(global_var.output + global_var.output_name + "\\" + "CSV" + "\\" + convert_folder_name);
                                // CreateText overwrites an existing CSV of the same name, and the
                                // using block closes the file even when the outer catch ends the
                                // run early.
                                using (System.IO.StreamWriter file = System.IO.File.CreateText(global_var.output + global_var.output_name + "\\" + "CSV" + "\\" + convert_folder_name + "\\" + global_var.chk_folder[i, i + 1] + ".csv"))
                                {
                                    // Seven header columns, matching the seven values written per
                                    // record further down.
                                    file.WriteLine("First Name" + "," + "Last Name" + "," + "City" + "," + "Country" + "," + "Street" + "," + "Email" + "," + "Mobile No");

                                    System.IO.DirectoryInfo directory1 = new System.IO.DirectoryInfo(temp + "BelvotoZimbraExport" + "\\" + convert_folder_name + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\");
                                    // The explicit Extension test below still filters the results,
                                    // so only names ending exactly in .meta are parsed.
                                    System.IO.FileInfo[] files = directory1.GetFiles("*.meta");
                                    // Progress counters are reset for each folder: total_count is
                                    // the folder's .meta count and mail_count the number of
                                    // records processed so far.
                                    global_var.total_count = 0;
                                    global_var.mail_count = 0;
                                    global_var.total_count = directory1.GetFiles("*.meta").Length;
                                    foreach (System.IO.FileInfo fileTemp in files)
                                    {
                                        if (fileTemp.Extension == ".meta")
                                        {
                                            if (global_var.stop == true) { break; }


                                            // The two lic values tested here mark a capped
                                            // licence. Once mail_count reaches 20, the folder's
                                            // loop ends; for example, the 21st contact record is
                                            // never read. Because mail_count resets per folder,
                                            // the cap applies to each folder separately.
                                            if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                            {
                                                if (global_var.mail_count >= 20)
                                                    break;
                                            }


                                            if (global_var.stop == false)
                                            {
                                                // Busy-waits while paused and pumps the message
                                                // loop, so the UI thread stays responsive and can
                                                // clear pause. stop is not re-checked until the next
                                                // file.
                                                while (global_var.pause == true)
                                                {
                                                    Application.DoEvents();
                                                }


                                                string metatext = fileTemp.Name;


                                                // The file is rebuilt from the same temp path as
                                                // directory1, with the folder names trimmed.
                                                string extractText = File.ReadAllText(temp + "BelvotoZimbraExport" + "\\" + convert_folder_name.Trim() + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\" + metatext);
                                                // Each .meta file is a JSON object. Only its
                                                // metadata string is used for fields, while subject,
                                                // sender and date are read but not written to the
                                                // CSV.
                                                dynamic json = JsonConvert.DeserializeObject(extractText);
                                                string subject = json["subject"];
                                                string sender = json["sender"];
                                                string date = json["date"];
                                                // If the JSON has no metadata value this is null,
                                                // and the Contains call below throws outside the
                                                // inner try. The outer catch then ends the whole
                                                // run and shows an error box for this folder.
                                                string metadata = json["metadata"];

                                                string fname = "", lname = "", city = "", country = "";
                                                string street = "", email = "", mobile = "", company = "", title = "";
                                                // A record counts as a contact only if the metadata
                                                // mentions at least one of the seven keys. Other
                                                // records are skipped without touching mail_count.
                                                if ((metadata.Contains("firstName") || metadata.Contains("lastName") || metadata.Contains("homeCity")
                                                    || metadata.Contains("homeCountry") || metadata.Contains("homeStreet") || metadata.Contains("email"))
                                                    || metadata.Contains("mobilePhone"))
                                                {
                                                    try
                                                    {
                                                        try
                                                        {
                                                            // Each field is found with the same approach: take a
                                                            // slice starting at the key name, split it on ':'
                                                            // and use the second piece, the text between the
                                                            // first and second colon. For example, a slice
                                                            // reading firstName:Ann7:x gives Ann7, and removing
                                                            // digits leaves Ann.
                                                            int i1 = metadata.IndexOf("firstName");
                                                            // The slice runs to the end of the text; the split
                                                            // below bounds the value. A missing key throws, and
                                                            // the catch then retries with a fixed 20-character
                                                            // slice.
                                                            string sdsd = metadata.Substring(i1);
                                                            string[] words = sdsd.Split(':');
                                                            string col1 = words[1];
                                                            fname = System.Text.RegularExpressions.Regex.Replace(col1, "[0-9]", "");
                                                        }
                                                        catch
                                                        {
                                                            // Fallback slice of 20 characters. If this also
                                                            // fails, fname stays empty, as lname does.
                                                            try
                                                            {
                                                                int i1 = metadata.IndexOf("firstName");
                                                                string sdsd = metadata.Substring(i1, 20);
                                                                string[] words = sdsd.Split(':');
                                                                string col1 = words[1];
                                                                fname = System.Text.RegularExpressions.Regex.Replace(col1, "[0-9]", "");
                                                            }
                                                            catch { }
                                                        }
                                                        try
                                                        {
                                                            // On failure lname stays empty instead of getting a
                                                            // placeholder.
                                                            int i2 = metadata.IndexOf("lastName");
                                                            string sdsd1 = metadata.Substring(i2);
                                                            string[] words1 = sdsd1.Split(':');
                                                            var col2 = words1[1];
                                                            lname = System.Text.RegularExpressions.Regex.Replace(col2, "[0-9]", "");
                                                        }
                                                        catch
                                                        {

                                                        }

                                                        int i11 = metadata.IndexOf("homeCity");


                                                        try
                                                        {
                                                            // Where homeCity is missing, IndexOf returns -1 and
                                                            // Substring throws, so city becomes Not Available.
                                                            string sdsds = metadata.Substring(i11);
                                                            string[] words2 = sdsds.Split(':');
                                                            string col3 = words2[1];
                                                            // \d+$ removes only the trailing run of digits. For
                                                            // example, Oslo12 becomes Oslo, while digits inside
                                                            // the value are kept.
                                                            string stringToRemove1 = @"\d+$";
                                                            string patternToMatch1 = "";
                                                            System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex(stringToRemove1);
                                                            string outputText1 = regex1.Replace(col3, patternToMatch1);
                                                            // Commas become spaces so a city containing a comma
                                                            // does not shift the CSV columns. Only city and
                                                            // street get this treatment.
                                                            city = outputText1.Replace(",", " ");
                                                        }
                                                        catch
                                                        {
                                                            city = "Not Available";
                                                        }

                                                        try
                                                        {
                                                            // Same slicing as homeCity; a missing key yields
                                                            // Not Available.
                                                            int i21 = metadata.IndexOf("homeCountry");
                                                            string sdsds1 = metadata.Substring(i21);
                                                            string[] words3 = sdsds1.Split(':');
                                                            string col4 = words3[1];
                                                            string stringToRemove2 = @"\d+$";
                                                            string patternToMatch2 = "";
                                                            System.Text.RegularExpressions.Regex regex2 = new System.Text.RegularExpressions.Regex(stringToRemove2);
                                                            country = regex2.Replace(col4, patternToMatch2);
                                                        }
                                                        catch
                                                        {
                                                            country = "Not Available";
                                                        }

                                                        try
                                                        {
                                                            int i31 = metadata.IndexOf("homeStreet");
                                                            string sdsds12 = metadata.Substring(i31);
                                                            string[] words4 = sdsds12.Split(':');
                                                            string col5 = words4[1];
                                                            string stringToRemove3 = @"\d+$";
                                                            string patternToMatch3 = "";
                                                            System.Text.RegularExpressions.Regex regex3 = new System.Text.RegularExpressions.Regex(stringToRemove3);
                                                            string outputText = regex3.Replace(col5, patternToMatch3);
                                                            // Commas become spaces here too, keeping the street
                                                            // in one CSV column.
                                                            street = outputText.Replace(",", " ");
                                                        }
                                                        catch
                                                        {
                                                            street = "Not Available";
                                                        }


                                                        try
                                                        {
                                                            int i41 = metadata.IndexOf("email");
                                                            // The value ends at the next colon.
                                                            string sdsds13 = metadata.Substring(i41);
                                                            string[] words5 = sdsds13.Split(':');
                                                            string col6 = words5[1];
                                                            // Only the trailing digits, the next key's length,
                                                            // are removed from the email value.
                                                            email = System.Text.RegularExpressions.Regex.Replace(col6, "[0-9]+$", "");
                                                        }
                                                        catch
                                                        {
                                                            email = "Not Available";
                                                        }

                                                        try
                                                        {
                                                            int i51 = metadata.IndexOf("mobilePhone");
                                                            // The number keeps its own declared length, the
                                                            // digits before the colon, so the next key's length
                                                            // is not taken with it.
                                                            string sdsds14 = metadata.Substring(i51);
                                                            string[] words6 = sdsds14.Split(':');
                                                            var col7 = words6[1];
                                                            mobile = col7.Substring(0, int.Parse(System.Text.RegularExpressions.Regex.Match(words6[0], @"\d+$").Value));
                                                        }
                                                        catch
                                                        {
                                                            mobile = "Not Available";
                                                        }

                                                        try
                                                        {
                                                            // company and jobTitle are extracted the same way as
                                                            // the address fields, with trailing digits removed.
                                                            int i61 = metadata.IndexOf("company");
                                                            string sdsds15 = metadata.Substring(i61);
                                                            string[] words7 = sdsds15.Split(':');
                                                            string col8 = words7[1];
                                                            string stringToRemove4 = @"\d+$";
                                                            string patternToMatch4 = "";
                                                            System.Text.RegularExpressions.Regex regex4 = new System.Text.RegularExpressions.Regex(stringToRemove4);
                                                            string outputText4 = regex4.Replace(col8, patternToMatch4);
                                                            company = outputText4;
                                                        }
                                                        catch
                                                        {
                                                            company = "Not Available";
                                                        }
                                                        try
                                                        {
                                                            int i71 = metadata.IndexOf("jobTitle");
                                                            string sdsds16 = metadata.Substring(i71);
                                                            string[] words8 = sdsds16.Split(':');
                                                            string col9 = words8[1];
                                                            string stringToRemove5 = @"\d+$";
                                                            string patternToMatch5 = "";
                                                            System.Text.RegularExpressions.Regex regex5 = new System.Text.RegularExpressions.Regex(stringToRemove5);
                                                            title = regex5.Replace(col9, patternToMatch5);
                                                        }
                                                        catch
                                                        {
                                                            title = "Not Available";
                                                        }

                                                        // Values are joined with plain commas and no
                                                        // quoting, so only city and street have commas
                                                        // replaced. Company and title are not part of the
                                                        // row.
                                                        file.WriteLine(fname + "," + lname + "," + city + "," + country + "," + street + "," + email + "," + mobile);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        failed = true;
                                                        MessageBox.Show(fileTemp.Name + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                    }
                                                    // Counted even when the inner catch reported an
                                                    // error and no row was written, so such records
                                                    // still count toward the 20-record cap.
                                                    global_var.mail_count++;


                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    failed = true;
                    MessageBox.Show(global_var.chk_folder[i, i + 1] + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Shown after a stop mid-run too, but not after an error box.
                if (!failed)
                    MessageBox.Show("Conversion Done Successfully!" + System.Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                global_var.mail_count = 0;
                // frmclose is cleared after each run.
                global_var.frmclose = false;
            }
            // convert_format2 is cleared even when the method exits because of stop, so the next
            // run needs the format set again.
            global_var.convert_format2 = "";
            global_var.convert_format2 = "";

        }

        /// <summary>
        /// Writes ICS appointment files when convert_format2 is ICS and chk_file_extnsn is ICS or
        /// META. Each .ics source is reloaded and saved again, and each .meta calendar record
        /// outside Inbox and Sent is rebuilt from its TZID timestamps. It reads the same selection
        /// rows as csv_conversion, and it also publishes tgz_name, tgz_path, tgz_folder_name and
        /// pst_path for the current folder.
        /// </summary>
        public static void calender_conversion()
        {
            Aspose.Email.License license = new Aspose.Email.License();
            license.SetLicense("Aspose.Email.lic");

            if (global_var.stop == false)
            {
                bool failed = false; int i = 0;
                try
                {
                    // j numbers the output files and is declared once per call. It is not reset
                    // between folders, so the numbering keeps growing across all folders of a run.
                    string temp = Path.GetTempPath(); int j = 0;
                    if (global_var.convert_format2 == "ICS")
                    {
                        if (global_var.chk_file_extnsn == "ICS" || global_var.chk_file_extnsn == "META")
                        {
                            for (i = 0; i < global_var.pos; i++)
                            {
                                if (global_var.stop == true) { break; }

                                global_var.tgz_name = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[i, i]);
                                global_var.chk_folder_name = global_var.chk_folder[i, i];
                                global_var.tgz_path = System.IO.Path.GetFileNameWithoutExtension(global_var.chk_folder[i, i]);
                                // The output goes one level deeper than the CSV path, ending in
                                // the mail folder name, and pst_path below points at this same
                                // folder.
                                DirectoryInfo df = Directory.CreateDirectory(global_var.output + global_var.output_name + "\\" + "ICS" + "\\" + global_var.tgz_name + "\\" + global_var.chk_folder[i, i + 1] + "\\");
                                global_var.tgz_folder_name = global_var.chk_folder[i, i + 1];
                                global_var.pst_path = global_var.output + global_var.output_name + "\\" + "ICS" + "\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[i, i + 1] + "\\";
                                System.IO.DirectoryInfo directory1 = new System.IO.DirectoryInfo(temp + "BelvotoZimbraExport" + "\\" + global_var.tgz_name + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\");
                                // Both patterns are merged into one list. The Extension tests
                                // below decide how each file is handled, and total_count is that
                                // combined count.
                                System.IO.FileInfo[] files = directory1.GetFiles("*.meta").Union(directory1.GetFiles("*.ics")).ToArray();
                                global_var.total_count = 0;
                                global_var.mail_count = 0;
                                global_var.total_count = directory1.GetFiles("*.meta").Union(directory1.GetFiles("*.ics")).ToArray().Length;
                                foreach (System.IO.FileInfo fileTemp in files)
                                {
                                    // .ics files are reloaded and saved again, and .meta files are
                                    // parsed. Files with other extensions that match a pattern are
                                    // ignored.
                                    if (fileTemp.Extension == ".ics")
                                    {
                                        if (global_var.stop == true) { break; }
                                        // Same cap test as the CSV path, reading the per-folder
                                        // mail_count. In this branch the count is not incremented,
                                        // so only counting done by the .meta branch moves it.
                                        if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                        {
                                            if (global_var.mail_count >= 20)
                                                break;
                                        }

                                        if (global_var.stop == false)
                                        {
                                            // Same busy-wait pause as in csv_conversion, keeping
                                            // the UI responsive until pause is cleared.
                                            while (global_var.pause == true)
                                            {
                                                Application.DoEvents();
                                            }
                                            string metatext = fileTemp.Name;
                                            // Load parses the source .ics file. A parse failure
                                            // ends the run through the outer catch, which shows
                                            // an error box for this folder.
                                            Aspose.Email.Mail.Appointment app = Aspose.Email.Mail.Appointment.Load(temp + "BelvotoZimbraExport" + "\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\" + metatext);
                                            string subject = app.Summary;
                                            string location = app.Location;
                                            string description = app.Description;
                                            DateTime startTime = app.StartDate;
                                            DateTime endTime = app.EndDate;
                                            // A new appointment is built from the loaded summary,
                                            // location, description and times, with fixed
                                            // organizer and attendee strings. Other properties of
                                            // the source are not copied.
                                            Aspose.Email.Mail.Appointment app2 = new Aspose.Email.Mail.Appointment(location, subject, description, startTime, endTime, "from@domain.com", "attendees@domain.com");
                                            // Output name is the folder name plus the running
                                            // counter. For example, the third file saved in a run
                                            // from a folder named Calendar is Calendar(2).ics.
                                            app2.Save(global_var.pst_path + global_var.chk_folder[i, i + 1] + "(" + j + ")" + ".ics", AppointmentSaveFormat.Ics);
                                            j++;
                                        }
                                    }
                                    else if ((fileTemp.Extension == ".meta") && !(global_var.chk_folder[i, i + 1].ToString() == "Inbox") && !(global_var.chk_folder[i, i + 1].ToString() == "Sent"))
                                    {
                                        if (global_var.stop == true) { break; }
                                        if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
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

                                            string emailDate = null;
                                            var metatext = fileTemp.Name;
                                            string extractText = File.ReadAllText(temp + "BelvotoZimbraExport" + "\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\" + metatext);
                                            dynamic json = JsonConvert.DeserializeObject(extractText);
                                            string subject = json["subject"];
                                            string sender = json["sender"];
                                            string date = json["date"];
                                            string metadata = json["metadata"];
                                            // Only records whose metadata mentions TZID, in any
                                            // case, produce an appointment. The regex below
                                            // matches only the upper-case form.
                                            if (metadata.ToUpper().Contains("TZID"))
                                            {
                                                {
                                                    // stic collects up to 50 parsed timestamps in match
                                                    // order; cmt_count is the next free slot.
                                                    int cmt_count = 0;
                                                    var stic = new string[50];
                                                    System.Text.RegularExpressions.Regex regex10 = new System.Text.RegularExpressions.Regex("TZID");

                                                    foreach (System.Text.RegularExpressions.Match pmcm1 in regex10.Matches(metadata))
                                                    {
                                                        try
                                                        {
                                                            // The slice starts at this match and runs to the
                                                            // end of the text. Splitting on ':' then takes the
                                                            // text after the first colon as a compact
                                                            // timestamp.
                                                            emailDate = metadata.Substring(pmcm1.Index);
                                                            string[] cams4 = emailDate.Split(':');
                                                            string cman = cams4[1];
                                                            // Reads a 15-character compact stamp: characters 0–3
                                                            // are the year, 4–5 the month, 6–7 the day, 8 the
                                                            // separator, 9–10 the hour, 11–12 the minutes and
                                                            // 13–14 the seconds. These are rebuilt as
                                                            // year-month-day, separator, hour:minute:second.
                                                            // Shorter text throws, and that match is skipped.
                                                            string dateml3 = cman.Substring(0, 4) + "-" + cman.Substring(4, 2) + "-" + cman.Substring(6, 2) + " " + cman.Substring(8, 1) + " " + cman.Substring(9, 2) + ":" + cman.Substring(11, 2) + ":" + cman.Substring(13, 2);
                                                            // Removing T drops the separator character and
                                                            // leaves two spaces between date and time, which
                                                            // Convert.ToDateTime accepts.
                                                            string dateml4 = dateml3.Replace("T", "");
                                                            stic[cmt_count] = dateml4;
                                                            cmt_count++;
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    // The first parsed stamp is taken as the start and
                                                    // the second as the end. An empty slot is null and
                                                    // converts to DateTime.MinValue, while unparseable
                                                    // text throws and ends the run through the outer
                                                    // catch, which shows an error box.
                                                    string dateml1 = stic[0];
                                                    DateTime startTime = Convert.ToDateTime(dateml1);
                                                    string dateml2 = stic[1];
                                                    DateTime endTime = Convert.ToDateTime(dateml2);
                                                    // The subject is the summary, with the two parsed
                                                    // times in the order shown and the same fixed
                                                    // organizer and attendee strings as the .ics branch.
                                                    Aspose.Email.Mail.Appointment app2 = new Aspose.Email.Mail.Appointment("", subject, "", endTime, startTime, "from@domain.com", "attendees@domain.com");
                                                    // Saved next to the reloaded .ics files and numbered
                                                    // with the same shared counter, so names from both
                                                    // branches never collide within a run.
                                                    app2.Save(global_var.pst_path + global_var.chk_folder[i, i + 1] + "(" + j + ")" + ".ics", AppointmentSaveFormat.Ics);
                                                    j++;
                                                    // Only this branch advances mail_count, which is
                                                    // what the 20-record cap checks.
                                                    global_var.mail_count++;

                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    failed = true;
                    MessageBox.Show(global_var.chk_folder[i, i + 1] + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Shown even when a mid-run stop ended the conversion early, but not after an
                // error box.
                if (!failed)
                    MessageBox.Show("Conversion Done Successfully!" + System.Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                global_var.mail_count = 0;
                global_var.frmclose = false;
            }
            // Cleared even when stop was set on entry, so the next run must choose a format again.
            global_var.convert_format2 = "";
        }
    }
}
