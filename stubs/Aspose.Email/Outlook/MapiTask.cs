/*
 * Stand-in for Aspose.Email's MAPI task: subject, body, start and due date and the few properties
 * the program sets; Save writes it as an Outlook task .msg with MsgKit (without the estimated
 * effort: MsgKit 3.0.5 fails to write its TimeSpan property), and the PST stand-in records it as
 * VTODO text.
 */
using System;
using System.Globalization;
using System.Text;

namespace Aspose.Email.Outlook
{
    public class MapiTask : IMapiMessageItem
    {
        public MapiTask(string subject, string body, DateTime startDate, DateTime dueDate)
        {
            Subject = subject;
            Body = body;
            StartDate = startDate;
            DueDate = dueDate;
        }

        internal string Subject { get; }

        internal string Body { get; }

        internal DateTime StartDate { get; }

        internal DateTime DueDate { get; }

        public MapiTaskHistory History { get; set; }

        public DateTime LastUpdate { get; set; }

        public MapiSensitivity Sensitivity { get; set; }

        /// <summary>
        /// The estimated effort in minutes.
        /// </summary>
        public int EstimatedEffort { get; set; }

        public void Save(string path, TaskSaveFormat format)
        {
            using (MsgKit.Task task = new MsgKit.Task(new MsgKit.Sender("", ""), Subject ?? ""))
            {
                task.BodyText = Body;
                if (StartDate != DateTime.MinValue)
                {
                    task.StartDate = StartDate;
                }
                if (DueDate != DateTime.MinValue)
                {
                    task.DueDate = DueDate;
                }
                task.Save(path);
            }
        }

        /// <summary>
        /// The task as a VTODO: summary, description, start and due dates, the properties set.
        /// </summary>
        internal string ToVTodo()
        {
            StringBuilder todo = new StringBuilder("BEGIN:VTODO\r\n");
            todo.Append("SUMMARY:").Append(Subject).Append("\r\n");
            todo.Append("DESCRIPTION:").Append(Body).Append("\r\n");
            todo.Append("DTSTART;VALUE=DATE:").Append(StartDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture)).Append("\r\n");
            todo.Append("DUE;VALUE=DATE:").Append(DueDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture)).Append("\r\n");
            todo.Append("LAST-MODIFIED:").Append(LastUpdate.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)).Append("\r\n");
            todo.Append("X-SENSITIVITY:").Append(Sensitivity).Append("\r\n");
            todo.Append("X-HISTORY:").Append(History).Append("\r\n");
            todo.Append("X-ESTIMATED-EFFORT:").Append(EstimatedEffort).Append("\r\n");
            return todo.Append("END:VTODO\r\n").ToString();
        }
    }

    public enum TaskSaveFormat
    {
        Msg,
    }

    public enum MapiTaskHistory
    {
        Assigned,
    }

    public enum MapiSensitivity
    {
        Personal,
    }

    /// <summary>
    /// What a PST folder takes through AddMapiMessageItem: a task, a contact or a calendar entry.
    /// </summary>
    public interface IMapiMessageItem
    {
    }
}
