/*
 * Finds groups of meetings that agree on seven attributes: base tag name, base tag user ID, start
 * date, duration, recurrence, recurrence end date and color. PerformCheck folds all meetings into
 * a dictionary keyed by a tuple of those values and keeps only groups with more than one member.
 * Each group becomes one nested issue, carrying a list of candidate solutions that the issue
 * validates when it is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForDuplicateMeetingsByAttributes : ISingleSiteCheckable
    {
        /// <summary>
        /// Supplies the login passed to every AssignMeetingToAnotherUser solution; it is null
        /// unless set, for example by --auto-preserve.
        /// </summary>
        private readonly Configuration configuration;

        public CheckForDuplicateMeetingsByAttributes(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string Name => $"Duplicate Meetings by Attribute";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null)
            {
                throw new ArgumentNullException(nameof(dataToCheck));
            }
            List<IResolvable> issues = dataToCheck.Meetings
                .Aggregate(new Dictionary<Tuple<string, int?, DateTime,int,string,DateTime?,int>, List<Meeting>>(), (prod, next) =>
                {
                    // Tuple compares its items by value, so two meetings share a list only when
                    // all seven values are equal, with two nulls counting as equal and strings
                    // compared case-sensitively.
                    var key = new Tuple<string, int?, DateTime, int, string, DateTime?, int>(next.BaseTagName, next.BaseTagUserID,next.StartDate,next.Duration,next.Recurrence,next.RecurrenceEndDate,next.Color);
                    if (!prod.ContainsKey(key))
                    {
                        prod[key] = new List<Meeting>();
                    }
                    prod[key].Add(next);
                    return prod;
                })
                .Select(e => e.Value)
                .Where(e => e.Count > 1)
                .Select(e =>
                {
                    // For a group of three, the list holds three DeleteMeeting entries (the first
                    // plus the two skipped ones), up to three MakeMeetingPublic, three
                    // AssignMeetingToAnotherUser and one MergeMeetings, in that order. A meeting
                    // gets MakeMeetingPublic only when no meeting in the whole data set without a
                    // user ID has its name, so a meeting with no user ID always matches itself and
                    // never gets one.
                    var issue = new DuplicateMeetingByAttributes(e, solutions: new List<IExecutable>()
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
                            .Concat(new List<IExecutable>() { new MergeMeetings(e) })
                            .ToList());
                    return issue;
                }
            ).ToList<IResolvable>();
            return issues;
        }
        private class DuplicateMeetingByAttributes : IResolvable
        {
            private readonly List<Meeting> duplicateMeetings;

            public DuplicateMeetingByAttributes(List<Meeting> duplicateMeetings, List<IExecutable> solutions)
            {
                this.duplicateMeetings = duplicateMeetings ?? throw new ArgumentNullException(nameof(duplicateMeetings));
                // PerformCheck passes only groups with Count > 1, so its groups always pass this
                // test.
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
                // The user ID is part of the grouping key, so the group is either all private or
                // all public, and the first meeting decides for all.
                var meetingType = duplicateMeetings.First().BaseTagUserID.HasValue ? "Private" : "Public";
                return $"{meetingType} Meeting with name {duplicateMeetings.First().BaseTagName} is {duplicateMeetings.Count} times in the database.";
            }
        }
    }
}
