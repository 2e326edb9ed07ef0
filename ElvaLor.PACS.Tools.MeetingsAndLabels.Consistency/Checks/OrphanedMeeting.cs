/*
 * Holds one meeting found orphaned together with the fixes offered for it, and renders a one-line
 * description naming the meeting's base tag name and key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    internal class OrphanedMeeting : IResolvable
    {
        private readonly Meeting meeting;

        public OrphanedMeeting(Meeting meeting, List<IExecutable> solutions)
        {
            this.meeting = meeting ?? throw new ArgumentNullException(nameof(meeting));
            Solutions = solutions ?? throw new ArgumentNullException(nameof(solutions));
            // The constructor throws unless at least one solution has type AutoDelete, so every
            // instance carries an AutoDelete option.
            if (!Solutions.Where(s => s.Type == ExecutableType.AutoDelete).Any()) { throw new ArgumentException("At least one AutoDelete solution is required."); }
        }

        public List<IExecutable> Solutions { get; private set; }

        public override string ToString() { return $"Meeting with name {meeting.BaseTagName} and MeetingKey {meeting.Key} is orphaned."; }
    }
}
