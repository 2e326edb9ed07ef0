/*
 * Finds meetings that share a GUID and reports each such group as one issue. Meetings without a
 * GUID are skipped, and the rest are folded into a dictionary keyed by GUID. Groups with more than
 * one member each become a nested issue that carries candidate solutions. Along with deletion,
 * making public, reassignment and merging, the solutions offer a fresh GUID for every member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForDuplicateMeetingsByGuid : ISingleSiteCheckable
    {
        /// <summary>
        /// Supplies the login passed to every AssignMeetingToAnotherUser solution; it is null
        /// unless set.
        /// </summary>
        private readonly Configuration configuration;

        public CheckForDuplicateMeetingsByGuid(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string Name => $"Duplicate Meetings by GUID";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null)
            {
                throw new ArgumentNullException(nameof(dataToCheck));
            }
            // Filtering before the fold lets the loop read Guid.Value without a check. A meeting
            // with no GUID is never reported here, even when it matches another meeting in every
            // other field.
            List<IResolvable> issues = dataToCheck.Meetings.Where(meeting => meeting.Guid.HasValue)
                .Aggregate(new Dictionary<Guid, List<Meeting>>(), (prod, next) =>
                {
                    if (!prod.ContainsKey(next.Guid.Value))
                    {
                        prod[next.Guid.Value] = new List<Meeting>();
                    }
                    prod[next.Guid.Value].Add(next);
                    return prod;
                })
                .Select(e => e.Value)
                .Where(e => e.Count > 1)
                .Select(e =>
                    {
                        // For two meetings sharing a GUID, the list holds two DeleteMeeting, up to
                        // two MakeMeetingPublic, two AssignMeetingToAnotherUser, two
                        // AssignNewGuidToMeeting and one MergeMeetings. User ID is not part of the
                        // key here, so one group can mix meetings with and without a user ID. A
                        // meeting without one always matches itself in the name test and gets no
                        // MakeMeetingPublic, so some members may get it while others do not.
                        var issue = new DuplicateMeetingsByGuid(e, solutions: new List<IExecutable>()
                            {
                                new DeleteMeeting(e.First())
                            }
                            //Add the deletion of all duplicated meetings
                            .Concat(e.Skip(1).Select(meeting => new DeleteMeeting(meeting)))
                            //If its not a public meeting
                            .Concat(e.Where(meeting =>
                                //Find a public meeting with the same name
                                !dataToCheck.Meetings.Where(m => !m.BaseTagUserID.HasValue).Where(m => m.BaseTagName == meeting.BaseTagName).Any()
                            ).Select(meeting => new MakeMeetingPublic(meeting)))
                            .Concat(e.Select(meeting => new AssignMeetingToAnotherUser(meeting, dataToCheck.Users, configuration.UserLoginForAutoPreserve)))
                            //Generate new GUID for duplicated meetings
                            .Concat(e.Select(meeting => new AssignNewGuidToMeeting(meeting)))
                            .Concat(new List<IExecutable>() { new MergeMeetings(e) })
                            .ToList());
                        return issue;
                }
            ).ToList<IResolvable>();
            return issues;
        }

        private class DuplicateMeetingsByGuid : IResolvable
        {
            private readonly List<Meeting> duplicateMeetings;

            public DuplicateMeetingsByGuid(List<Meeting> duplicateMeetings, List<IExecutable> solutions)
            {
                this.duplicateMeetings = duplicateMeetings ?? throw new ArgumentNullException(nameof(duplicateMeetings));
                if(this.duplicateMeetings.Count<2)
                {
                    throw new ArgumentException("A list with at least two elements needs to be passed.");
                }

                this.Solutions = solutions ?? throw new ArgumentNullException(nameof(solutions));
                // Creation fails unless at least one solution reports the AutoDelete type.
                if(!this.Solutions.Where(s => s.Type == ExecutableType.AutoDelete).Any())
                {
                    throw new ArgumentException($"At least one AutoDelete solution is required.");
                }
            }

            public List<IExecutable> Solutions { get; private set; }

            public override string ToString()
            {
                // Guid always has a value here because only meetings with a GUID were grouped.
                return $"Meeting with Guid {duplicateMeetings.First().Guid.Value} is {duplicateMeetings.Count} times in the database.";
            }
        }
    }
}
