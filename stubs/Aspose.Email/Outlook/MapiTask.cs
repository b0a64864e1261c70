/*
 * Stand-in for Aspose.Email's MAPI task: subject, body, start and due date and the few properties
 * the program sets; Save writes it as an Outlook task .msg with MsgKit.
 */
using System;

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
                if (EstimatedEffort != 0)
                {
                    task.EstimatedEffort = TimeSpan.FromMinutes(EstimatedEffort);
                }
                task.Save(path);
            }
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
