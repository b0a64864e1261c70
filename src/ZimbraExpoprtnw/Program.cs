/*
 * The start: takes the format, the output folder, the archives with their selected folders and the
 * form's choices from the command line, unpacks each archive into the staging folder the
 * Conversion methods read, sets global_var as the form did and runs the method of the format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace ZimbraExpoprtnw
{
    /// <summary>
    /// Turns the command line into one conversion method, a list of archive and folder rows and the
    /// form's choices, and hands them to the Conversion methods through the static fields of
    /// global_var. Each archive is unpacked into its staging folder as soon as it is read, because
    /// later folder names refer to it, and an archive given with no folders gets all its top-level
    /// folders. A NAME=VALUE argument sets the global_var field with that name by reflection. An
    /// unknown format, unknown name or folder before the first archive prints the usage and returns
    /// 1. Ctrl+C sets the stop flag instead of ending the process.
    /// </summary>
    internal static class Program
    {
        private const string Usage =
            "usage: ZimbraExpoprtnw FORMAT OUTPUT ARCHIVE.tgz [FOLDER ...] [ARCHIVE.tgz [FOLDER ...]] [NAME=VALUE ...]\n" +
            "  FORMAT: MSG, EML, PDF, MBOX, PST, PST_SEPARATE, NSF, NSF_SEPARATE, NSF_CONTACTS, CSV, ICS, VCF\n" +
            "  NAME: email_format, email_optn, email_att, split_size";

        private static readonly string[] Choices = { "email_format", "email_optn", "email_att", "split_size" };

        [STAThread]
        internal static int Main(string[] args)
        {
            // Select runs before any argument is read, so the format fields it sets are in place
            // before the loop.
            Action conversion = args.Length > 0 ? Select(args[0]) : null;
            List<string[]> rows = new List<string[]>();
            string archive = null;
            // Arguments start at index 2 because args[0] is the format and args[1] the output
            // folder; with fewer than three arguments the loop is skipped, archive stays null and
            // the usage is printed, so args[1] is never read then.
            for (int i = 2; i < args.Length && conversion != null; i++)
            {
                string arg = args[i];
                if (arg.EndsWith(".tgz", StringComparison.OrdinalIgnoreCase) || arg.EndsWith(".tar.gz", StringComparison.OrdinalIgnoreCase))
                {
                    // Closes the previous archive before switching: if no folder names followed
                    // it, it takes all its folders now, while its staging folder is still filled.
                    AddAllFolders(rows, archive);
                    archive = arg;
                    Unpack(archive);
                }
                else if (arg.Contains("="))
                {
                    // Only the first '=' splits: "split_size=10 MB" gives the name "split_size"
                    // and the value "10 MB".
                    string name = arg.Substring(0, arg.IndexOf('='));
                    if (Choices.Contains(name))
                    {
                        typeof(global_var).GetField(name).SetValue(null, arg.Substring(arg.IndexOf('=') + 1));
                    }
                    else
                    {
                        // Setting conversion to null also ends the loop through its condition.
                        conversion = null;
                    }
                }
                else if (archive == null)
                {
                    conversion = null;
                }
                else
                {
                    rows.Add(new[] { archive, arg });
                }
            }
            if (conversion == null || archive == null)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }
            // The last archive has no later archive to close it, so it is handled here.
            AddAllFolders(rows, archive);

            // Gives an absolute path with exactly one separator at the end: "out/" or "out" both
            // become the full path of out plus one separator.
            global_var.output = Path.GetFullPath(args[1]).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            global_var.output_name = "";
            global_var.pos = rows.Count;
            // Row i sits on the diagonal at [i,i] and [i,i+1], so the array needs one more column
            // than rows; with 2 rows it is 2 by 3 and the other cells stay null.
            global_var.chk_folder = new string[rows.Count, rows.Count + 1];
            for (int i = 0; i < rows.Count; i++)
            {
                global_var.chk_folder[i, i] = rows[i][0];
                global_var.chk_folder[i, i + 1] = rows[i][1];
            }
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling the event keeps the process running.
                e.Cancel = true;
                global_var.stop = true;
            };
            conversion();
            // The result is 0 whenever the conversion method returns without throwing.
            return 0;
        }

        /// <summary>
        /// The method for a format, with the format fields the form set for it; null for an
        /// unknown format.
        /// </summary>
        private static Action Select(string format)
        {
            switch (format)
            {
                // MSG and EML share one method and differ only by convert_format; CSV, ICS and VCF
                // each set convert_format2 instead.
                case "MSG":
                case "EML":
                    global_var.convert_format = format;
                    return Conversion.msg_eml;
                case "PDF":
                    return Conversion.pdf_convert;
                case "MBOX":
                    return Conversion.mbox_convert;
                case "PST":
                    return Conversion.pst_convert;
                case "PST_SEPARATE":
                    return Conversion.separate_pst;
                case "NSF":
                    return Conversion.nsf_conversion;
                case "NSF_SEPARATE":
                    return Conversion.separate_nsf_convertion;
                case "NSF_CONTACTS":
                    return Conversion.nsf_contact;
                case "CSV":
                    global_var.convert_format2 = "CSV";
                    return Conversion.csv_conversion;
                case "ICS":
                    global_var.convert_format2 = "ICS";
                    return Conversion.calender_conversion;
                case "VCF":
                    global_var.convert_format2 = "VCF";
                    return Conversion.vsf_vcard;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The staging folder the Conversion methods read an archive's folders from.
        /// </summary>
        private static string Staging(string archive)
        {
            // Only the last extension is removed: "box.tgz" gives "box" but "box.tar.gz" gives
            // "box.tar".
            return Path.GetTempPath() + "BelvotoZimbraExport/" + Path.GetFileNameWithoutExtension(archive);
        }

        private static void Unpack(string archive)
        {
            string staging = Staging(archive);
            if (Directory.Exists(staging))
            {
                // An earlier extraction is removed first, so no files from it are left among the
                // folders listed later.
                Directory.Delete(staging, true);
            }
            Directory.CreateDirectory(staging);
            using (Stream stream = File.OpenRead(archive))
            using (IReader reader = ReaderFactory.Open(stream))
            {
                // ExtractFullPath keeps the archive's folder tree, which is what AddAllFolders
                // lists.
                reader.WriteAllToDirectory(staging, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
            }
        }

        /// <summary>
        /// An archive given with no folders after it takes every top-level folder it holds.
        /// </summary>
        private static void AddAllFolders(List<string[]> rows, string archive)
        {
            // Runs only when the archive has no row yet, so named folders are never joined by all
            // the others.
            if (archive != null && !rows.Any(row => row[0] == archive))
            {
                // Ordinal sorting gives the rows the same order on every run.
                foreach (string folder in Directory.GetDirectories(Staging(archive)).OrderBy(f => f, StringComparer.Ordinal))
                {
                    rows.Add(new[] { archive, Path.GetFileName(folder) });
                }
            }
        }
    }
}
