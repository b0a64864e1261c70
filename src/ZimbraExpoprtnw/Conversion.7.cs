/*
 * Converts each selected folder of an unpacked backup into documents inside a Notes mail database
 * built from the first mail template the local Notes directory can open. The method walks
 * global_var.chk_folder up to global_var.pos and reads the .eml, .meta and .ics files under each
 * folder's temp directory. It writes Message documents for mail and Task or Appointment documents
 * for the rest. It reads shared state from global_var (stop, pause, lic, split_size and the output
 * names) and writes the counters and current database path back into it.
 */
using System;
using Aspose.Email;
using Aspose.Email.Mail;
using Aspose.Email.Outlook.Pst;
using Domino;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZimbraExpoprtnw
{
	internal partial class Conversion
	{
		/// <summary>
		/// Runs the whole export on the calling thread. Pause is honoured by pumping Windows
		/// messages, so this expects to run from the UI with global_var already filled in. It
		/// returns without output if stop is already set or no template opens.
		/// </summary>
		public static void nsf_conversion()
		{
			Aspose.Email.License license = new Aspose.Email.License();
			// Must run before any Aspose load or save call below.
			license.SetLicense("Aspose.Email.lic");
			if (!global_var.stop)
			{
				// str2 holds the current database size text used by the split check.
				string str2 = "";
				bool failed = false;
				FolderInfo info = null;
				string tempPath = Path.GetTempPath();
				int index = 0;
				DirectoryInfo info2 = Directory.CreateDirectory(global_var.output + global_var.output_name + @"\NSF");
				// Each attachment is written into this temp folder before being embedded, so the
				// folder must exist first.
				DirectoryInfo info3 = Directory.CreateDirectory(Path.GetTempPath() + @"\TGZ_NSF_Attachments");
				string path = Path.GetTempPath() + @"\TGZ_NSF_Attachments\";
				string str7 = global_var.output + global_var.output_name + @"\NSF\";
				NotesSession session = new NotesSession();
				// An empty string initialises the session with the current Notes user id.
				session.Initialize("");
				NotesDbDirectory directory = null;
				NotesDatabase database = null;
				NotesRichTextItem item;
				NotesMIMEHeader header;
				NotesMIMEEntity entity;
				NotesStream stream;
				NotesEmbeddedObject obj3;
				NotesDatabase hub = null;
				// An empty server name gives the local data directory, where the mail templates
				// are looked up.
				directory = session.GetDbDirectory("");
				// Templates are tried newest first, and each failure falls through to the next. If
				// every one fails, only a message box is shown and hub stays null.
				try
				{
					hub = directory.OpenDatabase("mail9.ntf", true);
				}
				catch (Exception)
				{
					try
					{
						hub = directory.OpenDatabase("mail85.ntf", true);
					}
					catch (Exception)
					{
						try
						{
							hub = directory.OpenDatabase("mail8.ntf", true);
						}
						catch (Exception)
						{
							try
							{
								hub = directory.OpenDatabase("mail7.ntf", true);
							}
							catch (Exception)
							{
								try
								{
									hub = directory.OpenDatabase("mail65.ntf", true);
								}
								catch (Exception)
								{
									try
									{
										hub = directory.OpenDatabase("mail6.ntf", true);
									}
									catch (Exception)
									{
										try
										{
											hub = directory.OpenDatabase("mail5.ntf", true);
										}
										catch (Exception)
										{
											try
											{
												hub = directory.OpenDatabase("mail45.ntf", true);
											}
											catch (Exception)
											{
												try
												{
													hub = directory.OpenDatabase("mail4.ntf", true);
												}
												catch (Exception)
												{
													MessageBox.Show("Lotus Notes is not properly configured or installed !!", "MBOX Export", MessageBoxButtons.OK, MessageBoxIcon.Hand);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				if (hub == null)
				{
					return;
				}
				// index is still 0 here, so the first database is named after the first row's
				// backup entry.
				global_var.tgz_name = Path.GetFileNameWithoutExtension(global_var.chk_folder[index, index]);
				// A database left by an earlier run into the same folder is opened and added to.
				database = File.Exists(str7 + global_var.tgz_name + ".nsf") ? directory.OpenDatabase(str7 + global_var.tgz_name + ".nsf", true) : hub.CreateFromTemplate("", str7 + global_var.tgz_name + ".nsf", true, 0);
				global_var.nsf_path = str7 + global_var.tgz_name + ".nsf";
				database.Title = "BelvoTo";
				database.GrantAccess("Default", ACLLEVEL.ACLLEVEL_READER);
				// Reopens the new database by its path, and all later documents are created
				// through this handle.
				database = directory.OpenDatabase(global_var.nsf_path, true);
				global_var.total_count = 0;
				// num2 counts the split databases and becomes the "(n)" suffix of each new file
				// name.
				int num2 = 0;
				index = 0;
				// Rows of chk_folder are read on the diagonal: [i,i] is the backup file name and
				// [i,i+1] is the folder name inside it.
				while (index < global_var.pos)
				{
					// Any exception ends the rest of the current folder with an error box, and the
					// loop moves on to the next row.
					try
					{
						if (global_var.stop)
						{
							break;
						}
						global_var.tgz_name = Path.GetFileNameWithoutExtension(global_var.chk_folder[index, index]);
						global_var.mail_count = 0;
						// mail_count restarts per folder, so the licence cap of 20 applies to each
						// folder separately.
						global_var.total_count = 0;
						global_var.chk_folder_name = global_var.chk_folder[index, index];
						global_var.tgz_folder_name = global_var.chk_folder[index, index + 1];
						int num = 0;
						DirectoryInfo info4 = Directory.CreateDirectory(tempPath + @"BelvotoZimbraExportHTML\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1].Trim());
						DirectoryInfo info5 = new DirectoryInfo(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[index, index + 1] + @"\");
						DirectoryInfo info6 = new DirectoryInfo(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1] + @"\");
						// Scans the folder's .meta files only to set the calendar and contact
						// markers; value becomes "Cal" once one of them contains TZID.
						string value = "";
						string str4 = "";
						FileInfo[] files = info6.GetFiles("*.meta");
						string needle = "TZID";
						string str17 = "firstName";
						foreach (FileInfo info7 in files)
						{
							string haystack = File.ReadAllText(info7.FullName);
							// For Inbox or Sent folders the scan stops at the first file, so those
							// folders are never marked.
							if ((info7.Extension == ".meta") && (global_var.chk_folder[index, index + 1].Contains("Inbox") || global_var.chk_folder[index, index + 1].Contains("Sent")))
							{
								break;
							}
							if (haystack.Contains(needle))
							{
								value = "Cal";
							}
							if (haystack.Contains(str17))
							{
								str4 = "Contact";
							}
						}
						StringBuilder builder = new StringBuilder();
						// Files are processed as all .eml files first, then .meta, then .ics, in
						// the order Union produces.
						FileInfo[] infoArray2 = info5.GetFiles("*.eml").Union<FileInfo>(info5.GetFiles("*.meta")).Union<FileInfo>(info5.GetFiles("*.ics")).ToArray<FileInfo>();
						global_var.total_count = info5.GetFiles("*.eml").Union<FileInfo>(info5.GetFiles("*.meta")).Union<FileInfo>(info5.GetFiles("*.ics")).ToArray<FileInfo>().Length;
						string file = "";
						foreach (FileInfo info8 in infoArray2)
						{
							if (info8.Extension == ".eml")
							{
								if (global_var.stop)
								{
									break;
								}
								// When lic equals either restricted marker, the folder stops after
								// 20 items of any kind, because all three branches share
								// mail_count.
								if (((global_var.lic == "ZGVtbw") || (global_var.lic == "Expired")) && (global_var.mail_count >= 20))
								{
									break;
								}
								if (!global_var.stop)
								{
									// Spins while paused, calling DoEvents so the UI can clear the
									// pause or set stop.
									while (global_var.pause)
									{
										Application.DoEvents();
									}
									file = info8.Name;
									Aspose.Email.Mail.MailMessage message = Aspose.Email.Mail.MailMessage.Load(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1] + @"\" + file);
									MailAddressCollection to = message.To;
									MailAddress sender = message.From;
									if (sender == null)
									{
										sender = (MailAddress)"example@example.com";
									}
									string htmlBody = message.HtmlBody;
									string body = message.Body;
									string subject = message.Subject;
									DateTime date = message.Date;
									// Keeps only ASCII letters, digits, '.', '_', ' ' and '-' for
									// a file-system-safe name. For example, "Re: Q3/Plan" becomes
									// "Re Q3Plan", saved as "Re Q3Plan0.html" when num is 0.
									foreach (char ch in message.Subject)
									{
										if ((((ch >= '0') && (ch <= '9')) || ((ch >= 'A') && (ch <= 'Z'))) || ((((ch >= 'a') && (ch <= 'z')) || (ch == '.')) || (((ch == '_') || (ch == ' ')) || (ch == '-'))))
										{
											builder.Append(ch);
										}
									}
									// Before each message, the current database file size is
									// expressed in the unit named by split_size. For example, a
									// split_size of "500 MB" and a 524288000-byte file give
									// "500.00 MB". That reaches the limit, so "name(1).nsf" is
									// created and used from then on.
									if (global_var.split_size != "")
									{
										FileInfo info11 = new FileInfo(global_var.nsf_path);
										if (global_var.split_size.Contains("MB"))
										{
											str2 = (Convert.ToDouble(info11.Length) / 1048576.0).ToString(".00") + " MB";
										}
										else if (global_var.split_size.Contains("GB"))
										{
											str2 = (Convert.ToDouble(info11.Length) / 1073741824.0).ToString(".00") + " GB";
										}
										if (Convert.ToDouble(str2.Replace(" MB", "").Replace(" GB", "")) >= Convert.ToDouble(global_var.split_size.Replace(" MB", "").Replace(" GB", "")))
										{
											num2++;
											database = File.Exists(str7 + global_var.tgz_name + "(" + num2 + ").nsf") ? directory.OpenDatabase(str7 + global_var.tgz_name + "(" + num2 + ").nsf", true) : hub.CreateFromTemplate("", str7 + global_var.tgz_name + "(" + num2 + ").nsf", true, 0);
											database.Title = "BelvoTo";
											database.GrantAccess("Default", ACLLEVEL.ACLLEVEL_READER);
											global_var.nsf_path = str7 + global_var.tgz_name + "(" + num2 + ").nsf";
										}
									}
									// The message is rendered to HTML in temp, and that file is
									// streamed back below as the Notes body.
									message.Save(tempPath + @"BelvotoZimbraExportHTML\" + global_var.tgz_name + @"\" + global_var.chk_folder[index, index + 1] + @"\" + builder.ToString() + num + ".html", Aspose.Email.Mail.SaveOptions.DefaultHtml);
									stream = session.CreateStream();
									NotesDocument document3 = database.CreateDocument();
									document3.ReplaceItemValue("Form", "Message");
									MIME_ENCODING mIME_ENCODING = 0;
									// Subject, SendTo and From are set as MIME headers on the Body
									// entity, not as separate items.
									entity = document3.CreateMIMEEntity("Body");
									header = entity.CreateHeader("Subject");
									header.SetHeaderVal(subject);
									header = entity.CreateHeader("SendTo");
									header.SetHeaderVal(message.To.ToString());
									header = entity.CreateHeader("From");
									// From can be null, and ToString then throws, so a fixed
									// fallback string is written instead.
									try
									{
										header.SetHeaderVal(message.From.ToString());
									}
									catch (Exception)
									{
										header.SetHeaderVal("email@email.com");
									}
									document3.ReplaceItemValue("PostedDate", message.Date);
									// Reads the HTML file that was just saved, so the path must
									// match the Save call exactly, including num.
									stream.Open(tempPath + @"BelvotoZimbraExportHTML\" + global_var.tgz_name + @"\" + global_var.chk_folder[index, index + 1] + @"\" + builder.ToString() + num + ".html", "");
									entity.SetContentFromText(stream, "text/HTML;charset=UTF-8", mIME_ENCODING);
									session.ConvertMime = true;
									item = document3.CreateRichTextItem("Attachment");
									// ':' is removed and any path part is dropped from each
									// attachment name. An attachment with the same name as an
									// earlier one overwrites its temp file before that file is
									// embedded.
									foreach (Aspose.Email.Mail.Attachment attachment in message.Attachments)
									{
										string attachmentName = Path.GetFileName(attachment.Name.Replace(":", ""));
										attachment.Save(path + attachmentName);
										obj3 = item.EmbedObject(EMBED_TYPE.EMBED_ATTACHMENT, "", path + attachmentName, "Attachment");
									}
									// Forces the save, and PutInFolder then creates the target
									// folder if it is missing.
									document3.Save(true, true, false);
									document3.PutInFolder(global_var.chk_folder[index, index + 1], true);
									global_var.mail_count++;
									// The builder is cleared so the next subject starts empty. num
									// keeps HTML file names unique even for repeated subjects.
									builder.Clear();
									num++;
									// Closing the stream releases the HTML file.
									stream.Close();
								}
							}
							else if (info8.Extension == ".meta")
							{
								if (global_var.stop)
								{
									break;
								}
								if (((global_var.lic == "ZGVtbw") || (global_var.lic == "Expired")) && (global_var.mail_count >= 20))
								{
									break;
								}
								if (!global_var.stop)
								{
									while (global_var.pause)
									{
										Application.DoEvents();
									}
									// Task .meta files are JSON. Only those whose metadata string
									// contains VALUE=DATE produce a Task document, and others are
									// skipped without counting.
									if (global_var.chk_folder[index, index + 1].Contains("Tasks"))
									{
										DirectoryInfo info9 = Directory.CreateDirectory(tempPath + @"NSF_tasks");
										file = info8.Name;
										string str20 = File.ReadAllText(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[index, index + 1] + @"\" + file);
										dynamic viewChildden = JsonConvert.DeserializeObject(str20);
										string str21 = viewChildden["metadata"];
										if (str21.Contains("VALUE=DATE"))
										{
											string str22 = viewChildden["subject"];
											Regex regex = new Regex("VALUE=DATE");
											int num5 = 0;
											string[] strArray = new string[50];
											// For each match, the text after the first ':' is
											// taken and its first eight characters are read as
											// YYYYMMDD and joined with hyphens. Matches that fail
											// to parse are dropped silently.
											foreach (Match match in regex.Matches(str21))
											{
												try
												{
													string str23 = str21.Substring(match.Index);
													string[] strArray2 = str23.Split(new char[] { ':' });
													string str24 = strArray2[1];
													string str25 = str24.Substring(0, 4) + "-" + str24.Substring(4, 2) + "-" + str24.Substring(6, 2);
													strArray[num5] = str25;
													num5++;
												}
												catch (Exception)
												{
												}
											}
											// The first two extracted dates become start and due.
											// A missing entry is null, and Convert.ToDateTime
											// turns null into DateTime.MinValue.
											string s = strArray[0];
											string str27 = strArray[1];
											DateTime time = Convert.ToDateTime(s);
											DateTime time2 = Convert.ToDateTime(str27);
											stream = session.CreateStream();
											NotesDocument document = database.CreateDocument();
											document.ReplaceItemValue("Form", "Task");
											entity = document.CreateMIMEEntity("Body");
											header = entity.CreateHeader("Subject");
											header.SetHeaderVal(str22);
											header = entity.CreateHeader("StartDate");
											header.SetHeaderVal(time.ToString());
											header = entity.CreateHeader("DueDate");
											header.SetHeaderVal(time2.ToString());
											header = entity.CreateHeader("Description");
											header.SetHeaderVal(str22);
											document.Save(true, true, false);
											global_var.mail_count++;
											stream.Close();
										}
									}
									else if (value == "Cal")
									{
										string tzidPart = null;
										string str36 = info8.Name;
										string str37 = File.ReadAllText(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1].Trim() + @"\" + str36);
										dynamic obj5 = JsonConvert.DeserializeObject(str37);
										string str38 = obj5["subject"];
										string str39 = obj5["sender"];
										string str40 = obj5["date"];
										string metadata = obj5["metadata"];
										if (metadata.ToUpper().Contains("TZID"))
										{
											Regex regex = new Regex("TZID");
											int num7 = 0;
											string[] strArray = new string[50];
											foreach (Match match in regex.Matches(metadata))
											{
												try
												{
													// Each piece after the first ':' is read as
													// YYYYMMDDThhmmss. It is reformatted as "YYYY-MM-DD
													// T hh:mm:ss" and the 'T' is then removed, so
													// Convert.ToDateTime can parse it.
													tzidPart = metadata.Substring(match.Index);
													string[] strArray3 = tzidPart.Split(new char[] { ':' });
													string str41 = strArray3[1];
													string str42 = str41.Substring(0, 4) + "-" + str41.Substring(4, 2) + "-" + str41.Substring(6, 2) + " " + str41.Substring(8, 1) + " " + str41.Substring(9, 2) + ":" + str41.Substring(11, 2) + ":" + str41.Substring(13, 2);
													string str43 = str42.Replace("T", "");
													strArray[num7] = str43;
													num7++;
												}
												catch (Exception)
												{
												}
											}
											// The first two parsed values are used, and a missing
											// one becomes DateTime.MinValue. StartDate receives
											// the second value and DueDate the first.
											string str44 = strArray[0];
											DateTime time3 = Convert.ToDateTime(str44);
											string str45 = strArray[1];
											DateTime time4 = Convert.ToDateTime(str45);
											string str46 = time4.ToString();
											string str47 = time3.ToString();
											stream = session.CreateStream();
											NotesDocument document2 = database.CreateDocument();
											document2.ReplaceItemValue("Form", "Appointment");
											entity = document2.CreateMIMEEntity("Body");
											header = entity.CreateHeader("Subject");
											header.SetHeaderVal(str38);
											header = entity.CreateHeader("StartDate");
											header.SetHeaderVal(str46);
											header = entity.CreateHeader("DueDate");
											header.SetHeaderVal(str47);
											header = entity.CreateHeader("Description");
											header.SetHeaderVal(str38);
											document2.Save(true, true, false);
											global_var.mail_count++;
											stream.Close();
										}
									}
								}
							}
							else if (info8.Extension == ".ics")
							{
								// .ics files are loaded with Aspose and stored as Appointment
								// documents holding summary, start, end and description. Unlike the other
								// branches, stop and pause are not checked here.
								if (((global_var.lic == "ZGVtbw") || (global_var.lic == "Expired")) && (global_var.mail_count >= 20))
								{
									break;
								}
								string str48 = info8.Name;
								Aspose.Email.Mail.Appointment appointment = Aspose.Email.Mail.Appointment.Load(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1].Trim() + @"\" + str48);
								string str28 = appointment.Summary;
								string str29 = appointment.Location;
								string str30 = appointment.Description;
								DateTime startDate = appointment.StartDate;
								DateTime endDate = appointment.EndDate;
								stream = session.CreateStream();
								NotesDocument document4 = database.CreateDocument();
								document4.ReplaceItemValue("Form", "Appointment");
								entity = document4.CreateMIMEEntity("Body");
								header = entity.CreateHeader("Subject");
								header.SetHeaderVal(str28);
								header = entity.CreateHeader("StartDate");
								header.SetHeaderVal(startDate.ToString());
								header = entity.CreateHeader("DueDate");
								header.SetHeaderVal(endDate.ToString());
								header = entity.CreateHeader("Description");
								header.SetHeaderVal(str30);
								document4.Save(true, true, false);
								global_var.mail_count++;
								stream.Close();
							}
						}
					}
					catch (Exception ex)
					{
						failed = true;
						MessageBox.Show(global_var.chk_folder[index, index + 1] + " could not be fully converted: " + ex.Message, "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					index++;
				}
				// Shown once all rows are done, even when the loop ended early because of stop,
				// unless a folder failed.
				if (!failed)
				{
					MessageBox.Show("Conversion Done Successfully!" + Environment.NewLine + "Your Output files are saved in your selected location", "ZIMBRA Export", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
				// Resets the counter and frmclose for the next run.
				global_var.mail_count = 0;
				global_var.frmclose = false;
			}
		}
	}
}
