using System;
using System.Data.SqlClient;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Database;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions
{
    /// <summary>
    /// Task that removes one meeting; RemoveHelper carries out the actual delete.
    /// </summary>
    public class DeleteMeeting : IExecutable
    {
        /// <summary>
        /// The meeting to be deleted.
        /// </summary>
        public Meeting Meeting { get; }

        /// <summary>
        /// The meeting supplies both the key and the connection, so null is rejected right away.
        /// </summary>
        public DeleteMeeting(Meeting meeting)
        {
            this.Meeting = meeting ?? throw new ArgumentNullException(nameof(meeting));
        }

        /// <summary>
        /// This task will automatically be performed without any user interaction.
        /// </summary>
        public ExecutableType Type
        {
            get
            {
                // Reported as AutoDelete, so it can run without a prompt.
                return ExecutableType.AutoDelete;
            }
        }


        /// <summary>
        /// Will delete a Meeting from a given database.
        /// </summary>
        /// <returns>Always <code>true</code>.</returns>
        public bool Execute()
        {
            Console.WriteLine($"==> Deleting Meeting with Key {Meeting.Key} and name {Meeting.BaseTagName}");
            // The delete runs on the database the meeting was read from.
            RemoveHelper.RemoveFrom(Meeting, Meeting.OriginDatabase);
            return true;
        }

        public override string ToString()
        {
            return $"Delete Meeting with Key {Meeting.Key} and name {Meeting.BaseTagName}";
        }
    }
}
