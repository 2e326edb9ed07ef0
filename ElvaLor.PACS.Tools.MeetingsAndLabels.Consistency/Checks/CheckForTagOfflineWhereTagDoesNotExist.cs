/*
 * Finds offline tag assignments whose TagKey matches no tag and offers deletion as the only fix.
 * PerformCheck collects the existing tag keys and keeps each OfflineTagAssignments entry missing
 * from them. Each one is wrapped in TagOfflineWhereTagDoesNotExist, which reports the tag key and
 * the study UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForTagOfflineWhereTagDoesNotExist : ISingleSiteCheckable
    {
        public string Name => "Offline Tag Assignments where Tag does not exist";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck is null)
                throw new ArgumentNullException(nameof(dataToCheck));

            // Distinct prevents ToDictionary from throwing on duplicate tag keys.
            var tagKeys = dataToCheck.Tags
                .Select(tag => tag.Key)
                .Distinct()
                .ToDictionary(e => e, e => e);

            return dataToCheck.OfflineTagAssignments
                .Where(tagOffline => !tagKeys.ContainsKey(tagOffline.TagKey))
                .Select(tagOffline => new TagOfflineWhereTagDoesNotExist(tagOffline))
                .ToList<IResolvable>();
        }
    }

    internal class TagOfflineWhereTagDoesNotExist : IResolvable
    {
        private readonly TagOffline tagOffline;

        public TagOfflineWhereTagDoesNotExist(TagOffline tagOffline)
        {
            this.tagOffline = tagOffline ?? throw new ArgumentNullException(nameof(tagOffline));
        }

        public List<IExecutable> Solutions
        {
            // A fresh list and a fresh DeleteTagOffline are created on every read, so changing the
            // returned list does not affect later reads.
            get { return new List<IExecutable> { new DeleteTagOffline(tagOffline) }; }
        }

        public override string ToString()
        {
            return $"Tag Offline between tag with key {tagOffline.TagKey} and study UID {tagOffline.StudyInstanceUID} refers to a non existing tag.";
        }
    }
}
