/*
 * Reports offline tag assignments whose Creator matches no user ID and offers two fixes for each:
 * delete the record or give it to another user. PerformCheck builds a set of known user IDs,
 * filters OfflineTagAssignments by Creator, and passes each orphan with its solution list to
 * TagOfflineWhereCreatorDoesNotExist. That class requires at least one solution of type
 * AutoDelete. The reassignment fix receives the full user list and the configured
 * UserLoginForAutoPreserve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForTagOfflineWhereCreatorDoesNotExist : ISingleSiteCheckable
    {
        /// <summary>
        /// Read inside PerformCheck to supply the login that the reassignment solution receives.
        /// </summary>
        private readonly Configuration configuration;

        public CheckForTagOfflineWhereCreatorDoesNotExist(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string Name => "Offline Tag Assignments where Creator does not exist";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck is null)
                throw new ArgumentNullException(nameof(dataToCheck));

            // Distinct keeps ToDictionary from throwing when two users share an ID.
            var userIDs = dataToCheck.Users.Select(user => user.UserID).Distinct().ToDictionary(e => e, e => e);

            return dataToCheck.OfflineTagAssignments
                .Where(tagOffline => !userIDs.ContainsKey(tagOffline.Creator))
                .Select(tagOffline =>
                    new TagOfflineWhereCreatorDoesNotExist(tagOffline, new List<IExecutable>
                    {
                        new DeleteTagOffline(tagOffline),
                        new ChangeCreatorOfTagOffline(tagOffline, dataToCheck.Users, configuration.UserLoginForAutoPreserve),
                    })).ToList<IResolvable>();
        }
    }

    internal class TagOfflineWhereCreatorDoesNotExist : IResolvable
    {
        private readonly TagOffline tagOffline;

        public TagOfflineWhereCreatorDoesNotExist(TagOffline tagOffline, List<IExecutable> solutions)
        {
            this.tagOffline = tagOffline ?? throw new ArgumentNullException(nameof(tagOffline));
            // The list is stored as given, so the caller's list and Solutions are the same object.
            Solutions = solutions ?? throw new ArgumentNullException(nameof(solutions));

            // Throws unless some entry has Type AutoDelete, so an empty list also fails here.
            if (!Solutions.Where(s => s.Type == ExecutableType.AutoDelete).Any())
                throw new ArgumentException("At least one AutoDelete solution is required.");
        }

        public List<IExecutable> Solutions { get; private set; }

        public override string ToString()
        {
            return $"Creator of Tag Offline between tag with key {tagOffline.TagKey} and study {tagOffline.StudyInstanceUID} does not exist.";
        }
    }
}
