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
                                Directory.CreateDirectory(global_var.output + global_var.output_name + "\\" + "CSV" + "\\" + convert_folder_name);
                                // CreateText overwrites an existing CSV of the same name, and the
                                // using block closes the file even when the outer catch ends the
                                // run early.
                                using (System.IO.StreamWriter csvWriter = System.IO.File.CreateText(global_var.output + global_var.output_name + "\\" + "CSV" + "\\" + convert_folder_name + "\\" + global_var.chk_folder[i, i + 1] + ".csv"))
                                {
                                    // Seven header columns, matching the seven values written per
                                    // record further down.
                                    csvWriter.WriteLine("First Name" + "," + "Last Name" + "," + "City" + "," + "Country" + "," + "Street" + "," + "Email" + "," + "Mobile No");

                                    System.IO.DirectoryInfo sourceDir = new System.IO.DirectoryInfo(temp + "BelvotoZimbraExport" + "\\" + convert_folder_name + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\");
                                    // The explicit Extension test below still filters the results,
                                    // so only names ending exactly in .meta are parsed.
                                    System.IO.FileInfo[] files = sourceDir.GetFiles("*.meta");
                                    // Progress counters are reset for each folder: total_count is
                                    // the folder's .meta count and mail_count the number of
                                    // records processed so far.
                                    global_var.total_count = 0;
                                    global_var.mail_count = 0;
                                    global_var.total_count = sourceDir.GetFiles("*.meta").Length;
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


                                                string fileName = fileTemp.Name;


                                                // The file is rebuilt from the same temp path as
                                                // sourceDir, with the folder names trimmed.
                                                string metaText = File.ReadAllText(temp + "BelvotoZimbraExport" + "\\" + convert_folder_name.Trim() + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\" + fileName);
                                                // Each .meta file is a JSON object. Only its
                                                // metadata string is used for fields, while subject,
                                                // sender and date are read but not written to the
                                                // CSV.
                                                dynamic json = JsonConvert.DeserializeObject(metaText);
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
                                                            int firstNameIndex = metadata.IndexOf("firstName");
                                                            // The slice runs to the end of the text; the split
                                                            // below bounds the value. A missing key throws, and
                                                            // the catch then retries with a fixed 20-character
                                                            // slice.
                                                            string firstNameText = metadata.Substring(firstNameIndex);
                                                            string[] firstNameParts = firstNameText.Split(':');
                                                            string firstNameValue = firstNameParts[1];
                                                            fname = System.Text.RegularExpressions.Regex.Replace(firstNameValue, "[0-9]", "");
                                                        }
                                                        catch
                                                        {
                                                            // Fallback slice of 20 characters. If this also
                                                            // fails, fname stays empty, as lname does.
                                                            try
                                                            {
                                                                int firstNameIndex = metadata.IndexOf("firstName");
                                                                string firstNameText = metadata.Substring(firstNameIndex, 20);
                                                                string[] firstNameParts = firstNameText.Split(':');
                                                                string firstNameValue = firstNameParts[1];
                                                                fname = System.Text.RegularExpressions.Regex.Replace(firstNameValue, "[0-9]", "");
                                                            }
                                                            catch { }
                                                        }
                                                        try
                                                        {
                                                            // On failure lname stays empty instead of getting a
                                                            // placeholder.
                                                            int lastNameIndex = metadata.IndexOf("lastName");
                                                            string lastNameText = metadata.Substring(lastNameIndex);
                                                            string[] lastNameParts = lastNameText.Split(':');
                                                            var lastNameValue = lastNameParts[1];
                                                            lname = System.Text.RegularExpressions.Regex.Replace(lastNameValue, "[0-9]", "");
                                                        }
                                                        catch
                                                        {

                                                        }

                                                        int cityIndex = metadata.IndexOf("homeCity");


                                                        try
                                                        {
                                                            // Where homeCity is missing, IndexOf returns -1 and
                                                            // Substring throws, so city becomes Not Available.
                                                            string cityText = metadata.Substring(cityIndex);
                                                            string[] cityParts = cityText.Split(':');
                                                            string cityValue = cityParts[1];
                                                            // \d+$ removes only the trailing run of digits. For
                                                            // example, Oslo12 becomes Oslo, while digits inside
                                                            // the value are kept.
                                                            string pattern = @"\d+$";
                                                            string replacement = "";
                                                            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
                                                            string cityWithoutDigits = regex.Replace(cityValue, replacement);
                                                            // Commas become spaces so a city containing a comma
                                                            // does not shift the CSV columns. Only city and
                                                            // street get this treatment.
                                                            city = cityWithoutDigits.Replace(",", " ");
                                                        }
                                                        catch
                                                        {
                                                            city = "Not Available";
                                                        }

                                                        try
                                                        {
                                                            // Same slicing as homeCity; a missing key yields
                                                            // Not Available.
                                                            int countryIndex = metadata.IndexOf("homeCountry");
                                                            string countryText = metadata.Substring(countryIndex);
                                                            string[] countryParts = countryText.Split(':');
                                                            string countryValue = countryParts[1];
                                                            string pattern = @"\d+$";
                                                            string replacement = "";
                                                            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
                                                            country = regex.Replace(countryValue, replacement);
                                                        }
                                                        catch
                                                        {
                                                            country = "Not Available";
                                                        }

                                                        try
                                                        {
                                                            int streetIndex = metadata.IndexOf("homeStreet");
                                                            string streetText = metadata.Substring(streetIndex);
                                                            string[] streetParts = streetText.Split(':');
                                                            string streetValue = streetParts[1];
                                                            string pattern = @"\d+$";
                                                            string replacement = "";
                                                            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
                                                            string streetWithoutDigits = regex.Replace(streetValue, replacement);
                                                            // Commas become spaces here too, keeping the street
                                                            // in one CSV column.
                                                            street = streetWithoutDigits.Replace(",", " ");
                                                        }
                                                        catch
                                                        {
                                                            street = "Not Available";
                                                        }


                                                        try
                                                        {
                                                            int emailIndex = metadata.IndexOf("email");
                                                            // The value ends at the next colon.
                                                            string emailText = metadata.Substring(emailIndex);
                                                            string[] emailParts = emailText.Split(':');
                                                            string emailValue = emailParts[1];
                                                            // Only the trailing digits, the next key's length,
                                                            // are removed from the email value.
                                                            email = System.Text.RegularExpressions.Regex.Replace(emailValue, "[0-9]+$", "");
                                                        }
                                                        catch
                                                        {
                                                            email = "Not Available";
                                                        }

                                                        try
                                                        {
                                                            int mobileIndex = metadata.IndexOf("mobilePhone");
                                                            // The number keeps its own declared length, the
                                                            // digits before the colon, so the next key's length
                                                            // is not taken with it.
                                                            string mobileText = metadata.Substring(mobileIndex);
                                                            string[] mobileParts = mobileText.Split(':');
                                                            var mobileValue = mobileParts[1];
                                                            mobile = mobileValue.Substring(0, int.Parse(System.Text.RegularExpressions.Regex.Match(mobileParts[0], @"\d+$").Value));
                                                        }
                                                        catch
                                                        {
                                                            mobile = "Not Available";
                                                        }

                                                        try
                                                        {
                                                            // company and jobTitle are extracted the same way as
                                                            // the address fields, with trailing digits removed.
                                                            int companyIndex = metadata.IndexOf("company");
                                                            string companyText = metadata.Substring(companyIndex);
                                                            string[] companyParts = companyText.Split(':');
                                                            string companyValue = companyParts[1];
                                                            string pattern = @"\d+$";
                                                            string replacement = "";
                                                            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
                                                            string companyWithoutDigits = regex.Replace(companyValue, replacement);
                                                            company = companyWithoutDigits;
                                                        }
                                                        catch
                                                        {
                                                            company = "Not Available";
                                                        }
                                                        try
                                                        {
                                                            int jobTitleIndex = metadata.IndexOf("jobTitle");
                                                            string jobTitleText = metadata.Substring(jobTitleIndex);
                                                            string[] jobTitleParts = jobTitleText.Split(':');
                                                            string jobTitleValue = jobTitleParts[1];
                                                            string pattern = @"\d+$";
                                                            string replacement = "";
                                                            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
                                                            title = regex.Replace(jobTitleValue, replacement);
                                                        }
                                                        catch
                                                        {
                                                            title = "Not Available";
                                                        }

                                                        // Values are joined with plain commas and no
                                                        // quoting, so only city and street have commas
                                                        // replaced. Company and title are not part of the
                                                        // row.
                                                        csvWriter.WriteLine(fname + "," + lname + "," + city + "," + country + "," + street + "," + email + "," + mobile);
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
                                Directory.CreateDirectory(global_var.output + global_var.output_name + "\\" + "ICS" + "\\" + global_var.tgz_name + "\\" + global_var.chk_folder[i, i + 1] + "\\");
                                global_var.tgz_folder_name = global_var.chk_folder[i, i + 1];
                                global_var.pst_path = global_var.output + global_var.output_name + "\\" + "ICS" + "\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[i, i + 1] + "\\";
                                System.IO.DirectoryInfo sourceDir = new System.IO.DirectoryInfo(temp + "BelvotoZimbraExport" + "\\" + global_var.tgz_name + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\");
                                // Both patterns are merged into one list. The Extension tests
                                // below decide how each file is handled, and total_count is that
                                // combined count.
                                System.IO.FileInfo[] files = sourceDir.GetFiles("*.meta").Union(sourceDir.GetFiles("*.ics")).ToArray();
                                global_var.total_count = 0;
                                global_var.mail_count = 0;
                                global_var.total_count = sourceDir.GetFiles("*.meta").Union(sourceDir.GetFiles("*.ics")).ToArray().Length;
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
                                            string fileName = fileTemp.Name;
                                            // Load parses the source .ics file. A parse failure
                                            // ends the run through the outer catch, which shows
                                            // an error box for this folder.
                                            Aspose.Email.Mail.Appointment appointment = Aspose.Email.Mail.Appointment.Load(temp + "BelvotoZimbraExport" + "\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\" + fileName);
                                            string subject = appointment.Summary;
                                            string location = appointment.Location;
                                            string description = appointment.Description;
                                            DateTime startTime = appointment.StartDate;
                                            DateTime endTime = appointment.EndDate;
                                            // A new appointment is built from the loaded summary,
                                            // location, description and times, with fixed
                                            // organizer and attendee strings. Other properties of
                                            // the source are not copied.
                                            Aspose.Email.Mail.Appointment newAppointment = new Aspose.Email.Mail.Appointment(location, subject, description, startTime, endTime, "from@domain.com", "attendees@domain.com");
                                            // Output name is the folder name plus the running
                                            // counter. For example, the third file saved in a run
                                            // from a folder named Calendar is Calendar(2).ics.
                                            newAppointment.Save(global_var.pst_path + global_var.chk_folder[i, i + 1] + "(" + j + ")" + ".ics", AppointmentSaveFormat.Ics);
                                            j++;
                                        }
                                    }
                                    else if ((fileTemp.Extension == ".meta") && !(global_var.chk_folder[i, i + 1] == "Inbox") && !(global_var.chk_folder[i, i + 1] == "Sent"))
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

                                            string tzidPart = null;
                                            var fileName = fileTemp.Name;
                                            string metaText = File.ReadAllText(temp + "BelvotoZimbraExport" + "\\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\" + fileName);
                                            dynamic json = JsonConvert.DeserializeObject(metaText);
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
                                                    // times collects up to 50 parsed timestamps in match
                                                    // order; timeCount is the next free slot.
                                                    int timeCount = 0;
                                                    var times = new string[50];
                                                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("TZID");

                                                    foreach (System.Text.RegularExpressions.Match match in regex.Matches(metadata))
                                                    {
                                                        try
                                                        {
                                                            // The slice starts at this match and runs to the
                                                            // end of the text. Splitting on ':' then takes the
                                                            // text after the first colon as a compact
                                                            // timestamp.
                                                            tzidPart = metadata.Substring(match.Index);
                                                            string[] timeParts = tzidPart.Split(':');
                                                            string compactTime = timeParts[1];
                                                            // Reads a 15-character compact stamp: characters 0–3
                                                            // are the year, 4–5 the month, 6–7 the day, 8 the
                                                            // separator, 9–10 the hour, 11–12 the minutes and
                                                            // 13–14 the seconds. These are rebuilt as
                                                            // year-month-day, separator, hour:minute:second.
                                                            // Shorter text throws, and that match is skipped.
                                                            string spacedTime = compactTime.Substring(0, 4) + "-" + compactTime.Substring(4, 2) + "-" + compactTime.Substring(6, 2) + " " + compactTime.Substring(8, 1) + " " + compactTime.Substring(9, 2) + ":" + compactTime.Substring(11, 2) + ":" + compactTime.Substring(13, 2);
                                                            // Removing T drops the separator character and
                                                            // leaves two spaces between date and time, which
                                                            // Convert.ToDateTime accepts.
                                                            string timeText = spacedTime.Replace("T", "");
                                                            times[timeCount] = timeText;
                                                            timeCount++;
                                                        }
                                                        catch
                                                        {
                                                        }
                                                    }
                                                    // The first parsed stamp is taken as the end and
                                                    // the second as the start. An empty slot is null and
                                                    // converts to DateTime.MinValue, while unparseable
                                                    // text throws and ends the run through the outer
                                                    // catch, which shows an error box.
                                                    string endText = times[0];
                                                    DateTime endTime = Convert.ToDateTime(endText);
                                                    string startText = times[1];
                                                    DateTime startTime = Convert.ToDateTime(startText);
                                                    // The subject is the summary, with the two parsed
                                                    // times in the order shown and the same fixed
                                                    // organizer and attendee strings as the .ics branch.
                                                    Aspose.Email.Mail.Appointment newAppointment = new Aspose.Email.Mail.Appointment("", subject, "", startTime, endTime, "from@domain.com", "attendees@domain.com");
                                                    // Saved next to the reloaded .ics files and numbered
                                                    // with the same shared counter, so names from both
                                                    // branches never collide within a run.
                                                    newAppointment.Save(global_var.pst_path + global_var.chk_folder[i, i + 1] + "(" + j + ")" + ".ics", AppointmentSaveFormat.Ics);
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
