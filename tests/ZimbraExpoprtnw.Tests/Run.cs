/*
 * What every test shares: an archive made from folders of data/, a call of Program.Main with it,
 * and a timer that closes the message boxes the conversion shows, so that the call returns. The
 * tests share global_var, so they run one at a time in one collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SharpCompress.Common;
using SharpCompress.Writers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZimbraExpoprtnw.Tests
{
    internal static class Run
    {
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        /// <summary>
        /// A fresh working folder for one test, under the temp folder.
        /// </summary>
        internal static string Folder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "ZimbraExpoprtnwTests", name);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes ARCHIVE.tgz into the folder, holding the named data folders; extra maps a path
        /// inside the archive to its text.
        /// </summary>
        internal static string Archive(string folder, string name, IEnumerable<string> dataFolders, IDictionary<string, string> extra = null)
        {
            string archive = Path.Combine(folder, name + ".tgz");
            using (Stream stream = File.Create(archive))
            using (IWriter writer = WriterFactory.Open(stream, ArchiveType.Tar, new WriterOptions(CompressionType.GZip)))
            {
                foreach (string dataFolder in dataFolders)
                {
                    foreach (string file in Directory.GetFiles(Path.Combine(Data, dataFolder)).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        writer.Write(dataFolder + "/" + Path.GetFileName(file), file);
                    }
                }
                foreach (KeyValuePair<string, string> entry in extra ?? new Dictionary<string, string>())
                {
                    writer.Write(entry.Key, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(entry.Value)), DateTime.Now);
                }
            }
            return archive;
        }

        /// <summary>
        /// Calls Program.Main with global_var as a fresh start has it, closing every message box
        /// after it appears; returns the exit code and adds the caption and text of each box shown to boxes.
        /// </summary>
        internal static int Main(List<string> boxes, params string[] args)
        {
            global_var.stop = false;
            global_var.pause = false;
            global_var.mail_count = 0;
            global_var.split_size = "";
            global_var.email_format = "ORIGINAL";
            global_var.email_optn = "ALL_OPTION";
            global_var.email_att = "SAVE_ATT_FOLDER";
            global_var.convert_format2 = null;
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Mono's message box draws its text, which it keeps in a private field.
                        object text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                        boxes?.Add(form.Text + ": " + text);
                        form.Close();
                    }
                };
                timer.Start();
                return Program.Main(args);
            }
        }

        internal static int Main(params string[] args)
        {
            return Main(null, args);
        }

        /// <summary>
        /// The files under a folder, as paths relative to it with '/', sorted.
        /// </summary>
        internal static List<string> Files(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.TrimEnd('/').Length + 1).Replace('\\', '/'))
                .OrderBy(f => f, StringComparer.Ordinal).ToList();
        }
    }
}
