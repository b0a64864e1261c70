/*
 * The state shared between the start and the Conversion methods: the selected archives and
 * folders, the output place, the form's choices, the progress counters and the stop and pause
 * flags.
 */
namespace ZimbraExpoprtnw
{
    internal static class global_var
    {
        /// <summary>
        /// Row i holds the archive path at [i,i] and the folder name at [i,i+1]; pos is the number
        /// of rows.
        /// </summary>
        public static string[,] chk_folder;
        public static int pos;

        public static bool stop;
        public static bool pause;
        public static bool frmclose;

        /// <summary>
        /// The licence state read by the per-folder item limit; "ZGVtbw" keeps the trial limit.
        /// </summary>
        public static string lic = "ZGVtbw";

        public static int mail_count;
        public static int total_count;

        public static string output;
        public static string output_name;

        public static string tgz_name;
        public static string tgz_folder_name;
        public static string chk_folder_name;
        public static string tgz_path;
        public static string pst_path;
        public static string nsf_path;

        /// <summary>
        /// "" means no split; otherwise a size such as "10 MB" or "2 GB", with the space.
        /// </summary>
        public static string split_size = "";

        public static string convert_format;
        public static string convert_format2;
        public static string chk_file_extnsn = "META";
        public static string email_format = "ORIGINAL";
        public static string email_optn = "ALL_OPTION";
        public static string email_att = "SAVE_ATT_FOLDER";
    }
}
