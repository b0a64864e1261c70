/*
 * Turns extracted contact metadata into vCard files. For each selected archive folder it reads
 * every .meta file from a matching folder under the temp directory and parses the JSON. It then
 * slices name, address, e-mail, phone, company and job title out of the metadata text by keyword
 * search. Each contact is saved under a per-archive, per-folder VCF output tree. Progress, pause,
 * stop and licence state all travel through shared static fields on global_var, which the caller
 * sets before the call and which this code resets on exit.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.Net.Mail;
using Aspose.Email.Outlook;
using NReco.PdfGenerator;
using System.Drawing.Printing;
using SharpCompress.Readers;
using Aspose.Email.Outlook.Pst;
using Newtonsoft.Json;
using Aspose.Email;
using System.Text.RegularExpressions;
using System.Diagnostics.Eventing.Reader;
namespace ZimbraExpoprtnw
{
    partial class Conversion
    {
        /// <summary>
        /// Built once, when the class is first touched, from the current user's temp folder; the
        /// value is fixed for the rest of the process.
        /// </summary>
        public static string tmp = Path.GetTempPath() + @"\PDF_Attachments\";
        public static string embd = Path.GetTempPath() + @"\TGZ_PDF_Attachments\";
        
        /// <summary>
        /// Runs the whole conversion synchronously and blocks until the final message box is
        /// dismissed. The caller must set global_var.pos, chk_folder, output, output_name,
        /// chk_file_extnsn and convert_format2 first. Work only happens when convert_format2 is
        /// "VCF" and chk_file_extnsn is "META".
        /// </summary>
        public static void vsf_vcard()
        {
            // The licence is loaded from the working directory on every call, before any Aspose
            // type is created below.
            Aspose.Email.License license = new Aspose.Email.License();
            license.SetLicense("Aspose.Email.lic");
            // If stop is already set, nothing runs and no message appears, but convert_format2 is
            // still cleared at the end.
            if (global_var.stop == false)
            {
                bool failed = false; int i = 0;
                try
                {
                    string tempPath = Path.GetTempPath();
                    if (global_var.convert_format2 == "VCF")
                    {
                        if (global_var.chk_file_extnsn == "META")
                        {
                            // chk_folder is read along its diagonal: [i, i] holds the archive path
                            // and [i, i+1] holds the folder name, for i from 0 to pos-1.
                            for (i = 0; i < global_var.pos; i++)
                            {
                                if (global_var.stop == true) { break; }
                                // tgz_name is the archive file name without extension, and it
                                // names both the temp source folder and the output subfolder.
                                global_var.tgz_name = Path.GetFileNameWithoutExtension(global_var.chk_folder[i, i]);
                                global_var.chk_folder_name = global_var.chk_folder[i, i];
                                // Creates output\output_name\VCF\tgz_name\folder, including any
                                // missing parents, before contacts are written into it.
                                Directory.CreateDirectory(global_var.output + global_var.output_name + "\\VCF" + "\\" + global_var.tgz_name + "\\" + global_var.chk_folder[i, i + 1]);
                                string outputPath = (global_var.output + global_var.output_name + "\\VCF" + "\\" + global_var.tgz_name +"\\" + global_var.chk_folder[i, i+ 1] + "\\");
                                // The source folder name is trimmed here but not in the output
                                // path above, so a folder name with stray spaces keeps them on the
                                // output side.
                                DirectoryInfo sourceDir = new DirectoryInfo(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\");
                                FileInfo[] metaFiles = sourceDir.GetFiles("*.meta");
                                // Both counters restart for every folder, so total_count and the
                                // trial limit below apply per folder, not per run.
                                global_var.total_count = 0;
                                global_var.mail_count = 0;
                                global_var.total_count = sourceDir.GetFiles("*.meta").Length;

                                foreach (FileInfo file in metaFiles)
                                {
                                    // Keeps only files whose extension is exactly ".meta"; the
                                    // comparison is case-sensitive.
                                    if (file.Extension == ".meta")
                                    {
                                        // Ends this folder's loop; the check at the top of the
                                        // outer loop then ends the remaining folders.
                                        if (global_var.stop == true) { break; }
                                        // For either of these two licence values, at most 20
                                        // counted items per folder are processed before moving to
                                        // the next folder.
                                        if (global_var.lic == "ZGVtbw" || global_var.lic == "Expired")
                                        {
                                            if (global_var.mail_count >= 20) { break; }
                                        }

                                        if (global_var.stop == false)
                                        {
                                            // While paused, the loop keeps calling
                                            // Application.DoEvents so the form still handles
                                            // clicks and a resume can clear the flag; this spins
                                            // the CPU until it does.
                                            while (global_var.pause == true)
                                            {
                                                Application.DoEvents();
                                            }
                                            string fileName = file.Name;
                                            string metaText = System.IO.File.ReadAllText(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + "\\" + global_var.chk_folder[i, i + 1].Trim() + "\\" + fileName);
                                            // The JSON is parsed dynamically, so a file without a
                                            // "metadata" string value throws here and ends the run
                                            // through the outer catch, without being counted.
                                            dynamic json = JsonConvert.DeserializeObject(metaText);
                                            string subject = json["subject"]; string sender = json["sender"]; string date = json["date"]; string metadata = json["metadata"];
                                            string fName = ""; string LName = "";
                                            string company = "";
                                            string cityText = ""; string country = "";
                                            string city = ""; string email = "";
                                            string mobile = ""; string street = "";
                                            string jobTitle = "";
                                            // Files whose metadata mentions none of these keys
                                            // produce no contact and do not count toward
                                            // mail_count or the trial limit.
                                            if (metadata.Contains("firstName") || metadata.Contains("lastName") || metadata.Contains("homeCity") || metadata.Contains("homeCountry") || metadata.Contains("homeStreet") || metadata.Contains("email") || metadata.Contains("mobilePhone") || metadata.Contains("company") || metadata.Contains("jobTitle"))
                                            {
                                                // Any exception that escapes the per-field handlers
                                                // abandons this contact with an error box, but the
                                                // item is still counted below.
                                                try
                                                {
                                                    try
                                                    {
                                                        // The slice runs from the key to the end of the text,
                                                        // and takes the text between the first and second
                                                        // colon. Example: "firstName:Anna9:lastName" gives
                                                        // "Anna9", and stripping all digits leaves "Anna".
                                                        int firstNameIndex = metadata.IndexOf("firstName");
                                                        string firstNameText = metadata.Substring(firstNameIndex);
                                                        string[] firstNameParts = firstNameText.Split(':');
                                                        string firstNameValue = firstNameParts[1];
                                                        fName = System.Text.RegularExpressions.Regex.Replace(firstNameValue, "[0-9]", "");
                                                    }
                                                    catch
                                                    {
                                                        // Fallback with a fixed 20-character window. If the
                                                        // key is absent, IndexOf returns -1 and both slices
                                                        // throw, which leaves fName empty, as LName is.
                                                        try
                                                        {
                                                            int firstNameIndex = metadata.IndexOf("firstName");
                                                            string firstNameText = metadata.Substring(firstNameIndex, 20);
                                                            string[] firstNameParts = firstNameText.Split(':');
                                                            string firstNameValue = firstNameParts[1];
                                                            fName = System.Text.RegularExpressions.Regex.Replace(firstNameValue, "[0-9]", "");
                                                        }
                                                        catch { }
                                                    }
                                                    // A lastName failure is swallowed and leaves LName
                                                    // empty, so the display name and file name end with
                                                    // a space.
                                                    try
                                                    {
                                                        int lastNameIndex = metadata.IndexOf("lastName");
                                                        string lastNameText = metadata.Substring(lastNameIndex);
                                                        string[] lastNameParts = lastNameText.Split(':');
                                                        string lastNameValue = lastNameParts[1];
                                                        LName = System.Text.RegularExpressions.Regex.Replace(lastNameValue, "[0-9]", "");
                                                    }                                                    
                                                    catch { }
                                                    // IndexOf cannot throw, so cityIndex is found outside the
                                                    // try; -1 makes the Substring inside it throw and
                                                    // selects the fallback.
                                                    int cityIndex = metadata.IndexOf("homeCity");
                                                    try
                                                    {
                                                        cityText = metadata.Substring(cityIndex);
                                                        string[] cityParts = cityText.Split(':');
                                                        string cityValue = cityParts[1];
                                                        // \d+$ strips only trailing digits, unlike the name
                                                        // fields, which drop every digit. Example:
                                                        // "Lyon4,Rhône" stays as is, while "Lyon4" becomes
                                                        // "Lyon". Commas then turn into spaces.
                                                        string pattern = @"\d+$";
                                                        string replacement = "";
                                                        System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                        string result = rgx.Replace(cityValue, replacement);
                                                        city = result.Replace(",", " ");
                                                    }
                                                    catch
                                                    {
                                                        // The "Not Available" fallbacks are real values and
                                                        // are written into the saved contact.
                                                        city = "Not Available";
                                                    }
                                                    try
                                                    {
                                                        int countryIndex = metadata.IndexOf("homeCountry");
                                                        string countryText = metadata.Substring(countryIndex);
                                                        string[] countryParts = countryText.Split(':');
                                                        string countryValue = countryParts[1];
                                                        string pattern = @"\d+$";
                                                        string replacement = "";
                                                        System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                        country = rgx.Replace(countryValue, replacement);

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
                                                        System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                        string result = rgx.Replace(streetValue, replacement);
                                                        street = result.Replace(",", " ");
                                                    }
                                                    catch
                                                    {
                                                        street = "Not Available";
                                                    }
                                                    try
                                                    {
                                                        int emailIndex = metadata.IndexOf("email");
                                                        // Only the trailing digits, the next key's length, are
                                                        // removed, so digits in the address itself stay.
                                                        string emailText = metadata.Substring(emailIndex);
                                                        string[] emailParts = emailText.Split(':');
                                                        string emailValue = emailParts[1];
                                                        email = System.Text.RegularExpressions.Regex.Replace(emailValue, "[0-9]+$", "");

                                                    }
                                                    catch
                                                    {
                                                        email = "Not Available";
                                                    }
                                                    try
                                                    {
                                                        int mobileIndex = metadata.IndexOf("mobilePhone");
                                                        // The phone keeps its own declared length, the
                                                        // digits before the colon, and is stored as the
                                                        // mobile number.
                                                        string mobileText = metadata.Substring(mobileIndex);
                                                        string[] mobileParts = mobileText.Split(':');
                                                        mobile = mobileParts[1].Substring(0, int.Parse(System.Text.RegularExpressions.Regex.Match(mobileParts[0], @"\d+$").Value));
                                                    }
                                                    catch
                                                    {
                                                        mobile = "Not Available";
                                                    }
                                                    try
                                                    {
                                                        // The company text feeds the professional info, not
                                                        // the postal address.
                                                        int companyIndex = metadata.IndexOf("company");
                                                        string companyText = metadata.Substring(companyIndex);
                                                        string[] companyParts = companyText.Split(':');
                                                        string companyValue = companyParts[1];
                                                        string pattern = @"\d+$";
                                                        string replacement = "";
                                                        System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                        company = rgx.Replace(companyValue, replacement);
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
                                                        System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                                                        jobTitle = rgx.Replace(jobTitleValue, replacement);
                                                    }
                                                    catch
                                                    {
                                                        jobTitle = "Not Available";
                                                    }
                                                    MapiContact contact = new MapiContact();
                                                    // CompanyName is set again explicitly a few lines
                                                    // down, whatever this constructor does with its
                                                    // arguments.
                                                    contact.ProfessionalInfo = new MapiContactProfessionalPropertySet(company, jobTitle);
                                                    contact.NameInfo.DisplayName = fName + " " + LName;
                                                    contact.Telephones.MobileTelephoneNumber = mobile;
                                                    contact.ProfessionalInfo.CompanyName = company;
                                                    contact.ElectronicAddresses.Email1 = email;
                                                    // The parts are joined with a comma and a space.
                                                    // Example: "Lyon", "5 Main St" and "France" give
                                                    // "Lyon, 5 Main St, France".
                                                    contact.PhysicalAddresses.HomeAddress.Address = city + ", " + street + ", " + country;
                                                    // The file name comes straight from the parsed name;
                                                    // a later contact with the same name is numbered, as
                                                    // "Anna Smith(1).vcf".
                                                    string vcfPath = outputPath + fName + " " + LName + ".vcf";
                                                    for (int n = 1; File.Exists(vcfPath); n++)
                                                        vcfPath = outputPath + fName + " " + LName + "(" + n + ").vcf";
                                                    string outputDir = Path.GetFullPath(outputPath);
                                                    // Saves only when the resolved path stays inside the
                                                    // folder's output directory; otherwise the contact
                                                    // is dropped silently and still counted.
                                                    if (Path.GetFullPath(vcfPath).StartsWith(outputDir, StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        contact.Save(vcfPath, ContactSaveFormat.VCard);
                                                    }
                                                  
                                                }
                                                catch (Exception ex)
                                                {
                                                    failed = true;
                                                    MessageBox.Show(file.Name + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                }
                                                // Counts every file that reached parsing, whether or
                                                // not its vCard was written, and this count is what
                                                // the trial limit checks.
                                                global_var.mail_count += 1;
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
                
                // Shown whenever stop was not set at entry, even after a stop or a trial cut-off,
                // but not after an error box.
                if (!failed)
                    MessageBox.Show("Conversion Done Successfully!" + Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Resets the shared counter so the next run starts its progress and trial count
                // from zero.
                global_var.mail_count = 0;
                global_var.frmclose = false;
            }
            // Cleared on every path, so the caller must set the format again before the next call.
            global_var.convert_format2 = "";
            
        }
        
       

    }
}
