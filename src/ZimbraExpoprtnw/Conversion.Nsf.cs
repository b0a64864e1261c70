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
				// nsfSizeText holds the current database size text used by the split check.
				string nsfSizeText = "";
				bool failed = false;
				string tempPath = Path.GetTempPath();
				int index = 0;
				Directory.CreateDirectory(global_var.output + global_var.output_name + @"\NSF");
				// Each attachment is written into this temp folder before being embedded, so the
				// folder must exist first.
				Directory.CreateDirectory(Path.GetTempPath() + @"\TGZ_NSF_Attachments");
				string attachmentTempPath = Path.GetTempPath() + @"\TGZ_NSF_Attachments\";
				string nsfOutputPath = global_var.output + global_var.output_name + @"\NSF\";
				NotesSession session = new NotesSession();
				// An empty string initialises the session with the current Notes user id.
				session.Initialize("");
				NotesDbDirectory directory = null;
				NotesDatabase database = null;
				NotesRichTextItem item;
				NotesMIMEHeader header;
				NotesMIMEEntity entity;
				NotesStream stream;
				NotesDatabase mailTemplate = null;
				// An empty server name gives the local data directory, where the mail templates
				// are looked up.
				directory = session.GetDbDirectory("");
				// Templates are tried newest first, and each failure falls through to the next. If
				// every one fails, only a message box is shown and mailTemplate stays null.
				try
				{
					mailTemplate = directory.OpenDatabase("mail9.ntf", true);
				}
				catch (Exception)
				{
					try
					{
						mailTemplate = directory.OpenDatabase("mail85.ntf", true);
					}
					catch (Exception)
					{
						try
						{
							mailTemplate = directory.OpenDatabase("mail8.ntf", true);
						}
						catch (Exception)
						{
							try
							{
								mailTemplate = directory.OpenDatabase("mail7.ntf", true);
							}
							catch (Exception)
							{
								try
								{
									mailTemplate = directory.OpenDatabase("mail65.ntf", true);
								}
								catch (Exception)
								{
									try
									{
										mailTemplate = directory.OpenDatabase("mail6.ntf", true);
									}
									catch (Exception)
									{
										try
										{
											mailTemplate = directory.OpenDatabase("mail5.ntf", true);
										}
										catch (Exception)
										{
											try
											{
												mailTemplate = directory.OpenDatabase("mail45.ntf", true);
											}
											catch (Exception)
											{
												try
												{
													mailTemplate = directory.OpenDatabase("mail4.ntf", true);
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
				if (mailTemplate == null)
				{
					return;
				}
				// index is still 0 here, so the first database is named after the first row's
				// backup entry.
				global_var.tgz_name = Path.GetFileNameWithoutExtension(global_var.chk_folder[index, index]);
				// A database left by an earlier run into the same folder is opened and added to.
				database = File.Exists(nsfOutputPath + global_var.tgz_name + ".nsf") ? directory.OpenDatabase(nsfOutputPath + global_var.tgz_name + ".nsf", true) : mailTemplate.CreateFromTemplate("", nsfOutputPath + global_var.tgz_name + ".nsf", true, 0);
				global_var.nsf_path = nsfOutputPath + global_var.tgz_name + ".nsf";
				database.Title = "BelvoTo";
				database.GrantAccess("Default", ACLLEVEL.ACLLEVEL_READER);
				// Reopens the new database by its path, and all later documents are created
				// through this handle.
				database = directory.OpenDatabase(global_var.nsf_path, true);
				global_var.total_count = 0;
				// splitCount counts the split databases and becomes the "(n)" suffix of each new file
				// name.
				int splitCount = 0;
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
						int htmlIndex = 0;
						Directory.CreateDirectory(tempPath + @"BelvotoZimbraExportHTML\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1].Trim());
						DirectoryInfo sourceDir = new DirectoryInfo(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[index, index + 1] + @"\");
						DirectoryInfo metaScanDir = new DirectoryInfo(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1] + @"\");
						// Scans the folder's .meta files only to set the calendar and contact
						// markers; isCalendar becomes "Cal" once one of them contains TZID.
						string isCalendar = "";
						string isContact = "";
						FileInfo[] files = metaScanDir.GetFiles("*.meta");
						string calendarKey = "TZID";
						string contactKey = "firstName";
						foreach (FileInfo metaFile in files)
						{
							string metaText = File.ReadAllText(metaFile.FullName);
							// For Inbox or Sent folders the scan stops at the first file, so those
							// folders are never marked.
							if ((metaFile.Extension == ".meta") && (global_var.chk_folder[index, index + 1].Contains("Inbox") || global_var.chk_folder[index, index + 1].Contains("Sent")))
							{
								break;
							}
							if (metaText.Contains(calendarKey))
							{
								isCalendar = "Cal";
							}
							if (metaText.Contains(contactKey))
							{
								isContact = "Contact";
							}
						}
						StringBuilder builder = new StringBuilder();
						// Files are processed as all .eml files first, then .meta, then .ics, in
						// the order Union produces.
						FileInfo[] stagedFiles = sourceDir.GetFiles("*.eml").Union<FileInfo>(sourceDir.GetFiles("*.meta")).Union<FileInfo>(sourceDir.GetFiles("*.ics")).ToArray<FileInfo>();
						global_var.total_count = sourceDir.GetFiles("*.eml").Union<FileInfo>(sourceDir.GetFiles("*.meta")).Union<FileInfo>(sourceDir.GetFiles("*.ics")).ToArray<FileInfo>().Length;
						string fileName = "";
						foreach (FileInfo stagedFile in stagedFiles)
						{
							if (stagedFile.Extension == ".eml")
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
									fileName = stagedFile.Name;
									Aspose.Email.Mail.MailMessage message = Aspose.Email.Mail.MailMessage.Load(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1] + @"\" + fileName);
									MailAddress sender = message.From;
									if (sender == null)
									{
										sender = "example@example.com";
									}
									string subject = message.Subject;
									// Keeps only ASCII letters, digits, '.', '_', ' ' and '-' for
									// a file-system-safe name. For example, "Re: Q3/Plan" becomes
									// "Re Q3Plan", saved as "Re Q3Plan0.html" when htmlIndex is 0.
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
										FileInfo nsfFile = new FileInfo(global_var.nsf_path);
										if (global_var.split_size.Contains("MB"))
										{
											nsfSizeText = (Convert.ToDouble(nsfFile.Length) / 1048576.0).ToString(".00") + " MB";
										}
										else if (global_var.split_size.Contains("GB"))
										{
											nsfSizeText = (Convert.ToDouble(nsfFile.Length) / 1073741824.0).ToString(".00") + " GB";
										}
										if (Convert.ToDouble(nsfSizeText.Replace(" MB", "").Replace(" GB", "")) >= Convert.ToDouble(global_var.split_size.Replace(" MB", "").Replace(" GB", "")))
										{
											splitCount++;
											database = File.Exists(nsfOutputPath + global_var.tgz_name + "(" + splitCount + ").nsf") ? directory.OpenDatabase(nsfOutputPath + global_var.tgz_name + "(" + splitCount + ").nsf", true) : mailTemplate.CreateFromTemplate("", nsfOutputPath + global_var.tgz_name + "(" + splitCount + ").nsf", true, 0);
											database.Title = "BelvoTo";
											database.GrantAccess("Default", ACLLEVEL.ACLLEVEL_READER);
											global_var.nsf_path = nsfOutputPath + global_var.tgz_name + "(" + splitCount + ").nsf";
										}
									}
									// The message is rendered to HTML in temp, and that file is
									// streamed back below as the Notes body.
									message.Save(tempPath + @"BelvotoZimbraExportHTML\" + global_var.tgz_name + @"\" + global_var.chk_folder[index, index + 1] + @"\" + builder.ToString() + htmlIndex + ".html", Aspose.Email.Mail.SaveOptions.DefaultHtml);
									stream = session.CreateStream();
									NotesDocument document = database.CreateDocument();
									document.ReplaceItemValue("Form", "Message");
									MIME_ENCODING encoding = 0;
									// Subject, SendTo and From are set as MIME headers on the Body
									// entity, not as separate items.
									entity = document.CreateMIMEEntity("Body");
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
									document.ReplaceItemValue("PostedDate", message.Date);
									// Reads the HTML file that was just saved, so the path must
									// match the Save call exactly, including htmlIndex.
									stream.Open(tempPath + @"BelvotoZimbraExportHTML\" + global_var.tgz_name + @"\" + global_var.chk_folder[index, index + 1] + @"\" + builder.ToString() + htmlIndex + ".html", "");
									entity.SetContentFromText(stream, "text/HTML;charset=UTF-8", encoding);
									session.ConvertMime = true;
									item = document.CreateRichTextItem("Attachment");
									// ':' is removed and any path part is dropped from each
									// attachment name. An attachment with the same name as an
									// earlier one overwrites its temp file before that file is
									// embedded.
									foreach (Aspose.Email.Mail.Attachment attachment in message.Attachments)
									{
										string attachmentName = Path.GetFileName(attachment.Name.Replace(":", ""));
										attachment.Save(attachmentTempPath + attachmentName);
										item.EmbedObject(EMBED_TYPE.EMBED_ATTACHMENT, "", attachmentTempPath + attachmentName, "Attachment");
									}
									// Forces the save, and PutInFolder then creates the target
									// folder if it is missing.
									document.Save(true, true, false);
									document.PutInFolder(global_var.chk_folder[index, index + 1], true);
									global_var.mail_count++;
									// The builder is cleared so the next subject starts empty. htmlIndex
									// keeps HTML file names unique even for repeated subjects.
									builder.Clear();
									htmlIndex++;
									// Closing the stream releases the HTML file.
									stream.Close();
								}
							}
							else if (stagedFile.Extension == ".meta")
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
										Directory.CreateDirectory(tempPath + @"NSF_tasks");
										fileName = stagedFile.Name;
										string metaText = File.ReadAllText(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name + @"\" + global_var.chk_folder[index, index + 1] + @"\" + fileName);
										dynamic json = JsonConvert.DeserializeObject(metaText);
										string metadata = json["metadata"];
										if (metadata.Contains("VALUE=DATE"))
										{
											string subject = json["subject"];
											Regex regex = new Regex("VALUE=DATE");
											int dateCount = 0;
											string[] dates = new string[50];
											// For each match, the text after the first ':' is
											// taken and its first eight characters are read as
											// YYYYMMDD and joined with hyphens. Matches that fail
											// to parse are dropped silently.
											foreach (Match match in regex.Matches(metadata))
											{
												try
												{
													string dateText = metadata.Substring(match.Index);
													string[] dateParts = dateText.Split(new char[] { ':' });
													string compactDate = dateParts[1];
													string isoDate = compactDate.Substring(0, 4) + "-" + compactDate.Substring(4, 2) + "-" + compactDate.Substring(6, 2);
													dates[dateCount] = isoDate;
													dateCount++;
												}
												catch (Exception)
												{
												}
											}
											// The first two extracted dates become start and due.
											// A missing entry is null, and Convert.ToDateTime
											// turns null into DateTime.MinValue.
											string startText = dates[0];
											string dueText = dates[1];
											DateTime startDate = Convert.ToDateTime(startText);
											DateTime dueDate = Convert.ToDateTime(dueText);
											stream = session.CreateStream();
											NotesDocument document = database.CreateDocument();
											document.ReplaceItemValue("Form", "Task");
											entity = document.CreateMIMEEntity("Body");
											header = entity.CreateHeader("Subject");
											header.SetHeaderVal(subject);
											header = entity.CreateHeader("StartDate");
											header.SetHeaderVal(startDate.ToString());
											header = entity.CreateHeader("DueDate");
											header.SetHeaderVal(dueDate.ToString());
											header = entity.CreateHeader("Description");
											header.SetHeaderVal(subject);
											document.Save(true, true, false);
											global_var.mail_count++;
											stream.Close();
										}
									}
									else if (isCalendar == "Cal")
									{
										string tzidPart = null;
										string calendarFileName = stagedFile.Name;
										string metaText = File.ReadAllText(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1].Trim() + @"\" + calendarFileName);
										dynamic json = JsonConvert.DeserializeObject(metaText);
										string subject = json["subject"];
										string sender = json["sender"];
										string date = json["date"];
										string metadata = json["metadata"];
										if (metadata.ToUpper().Contains("TZID"))
										{
											Regex regex = new Regex("TZID");
											int timeCount = 0;
											string[] times = new string[50];
											foreach (Match match in regex.Matches(metadata))
											{
												try
												{
													// Each piece after the first ':' is read as
													// YYYYMMDDThhmmss. It is reformatted as "YYYY-MM-DD
													// T hh:mm:ss" and the 'T' is then removed, so
													// Convert.ToDateTime can parse it.
													tzidPart = metadata.Substring(match.Index);
													string[] timeParts = tzidPart.Split(new char[] { ':' });
													string compactTime = timeParts[1];
													string spacedTime = compactTime.Substring(0, 4) + "-" + compactTime.Substring(4, 2) + "-" + compactTime.Substring(6, 2) + " " + compactTime.Substring(8, 1) + " " + compactTime.Substring(9, 2) + ":" + compactTime.Substring(11, 2) + ":" + compactTime.Substring(13, 2);
													string timeText = spacedTime.Replace("T", "");
													times[timeCount] = timeText;
													timeCount++;
												}
												catch (Exception)
												{
												}
											}
											// The first two parsed values are used, and a missing
											// one becomes DateTime.MinValue. StartDate receives
											// the second value and DueDate the first.
											string endText = times[0];
											DateTime endTime = Convert.ToDateTime(endText);
											string startText = times[1];
											DateTime startTime = Convert.ToDateTime(startText);
											string startTimeText = startTime.ToString();
											string endTimeText = endTime.ToString();
											stream = session.CreateStream();
											NotesDocument document = database.CreateDocument();
											document.ReplaceItemValue("Form", "Appointment");
											entity = document.CreateMIMEEntity("Body");
											header = entity.CreateHeader("Subject");
											header.SetHeaderVal(subject);
											header = entity.CreateHeader("StartDate");
											header.SetHeaderVal(startTimeText);
											header = entity.CreateHeader("DueDate");
											header.SetHeaderVal(endTimeText);
											header = entity.CreateHeader("Description");
											header.SetHeaderVal(subject);
											document.Save(true, true, false);
											global_var.mail_count++;
											stream.Close();
										}
									}
								}
							}
							else if (stagedFile.Extension == ".ics")
							{
								// .ics files are loaded with Aspose and stored as Appointment
								// documents holding summary, start, end and description. Unlike the other
								// branches, stop and pause are not checked here.
								if (((global_var.lic == "ZGVtbw") || (global_var.lic == "Expired")) && (global_var.mail_count >= 20))
								{
									break;
								}
								string icsFileName = stagedFile.Name;
								Aspose.Email.Mail.Appointment appointment = Aspose.Email.Mail.Appointment.Load(tempPath + @"BelvotoZimbraExport\" + global_var.tgz_name.Trim() + @"\" + global_var.chk_folder[index, index + 1].Trim() + @"\" + icsFileName);
								string summary = appointment.Summary;
								string description = appointment.Description;
								DateTime startDate = appointment.StartDate;
								DateTime endDate = appointment.EndDate;
								stream = session.CreateStream();
								NotesDocument document = database.CreateDocument();
								document.ReplaceItemValue("Form", "Appointment");
								entity = document.CreateMIMEEntity("Body");
								header = entity.CreateHeader("Subject");
								header.SetHeaderVal(summary);
								header = entity.CreateHeader("StartDate");
								header.SetHeaderVal(startDate.ToString());
								header = entity.CreateHeader("DueDate");
								header.SetHeaderVal(endDate.ToString());
								header = entity.CreateHeader("Description");
								header.SetHeaderVal(description);
								document.Save(true, true, false);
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
