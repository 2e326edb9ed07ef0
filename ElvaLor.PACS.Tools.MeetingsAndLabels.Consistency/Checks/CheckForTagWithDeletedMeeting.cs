/*
 * Finds tags that point to a meeting key absent from Meetings. For each one it offers two fixes:
 * delete the tag or remove its meeting reference. PerformCheck builds a set of meeting keys, skips
 * tags without a MeetingKey and wraps every remaining unmatched tag in TagWithDeletedMeeting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForTagWithDeletedMeeting : ISingleSiteCheckable
    {
        private readonly Configuration configuration;

        public CheckForTagWithDeletedMeeting(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string Name => "Tags with deleted Meeting";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck is null)
                throw new ArgumentNullException(nameof(dataToCheck));

            // Duplicate meeting keys are removed first because ToDictionary throws on a repeated
            // key.
            var meetingKeys = dataToCheck.Meetings
                .Select(meeting => meeting.Key)
                .Distinct()
                .ToDictionary(e => e, e => e);

            return dataToCheck.Tags
                .Where(tag => tag.MeetingKey.HasValue)
                .Where(tag => !meetingKeys.ContainsKey(tag.MeetingKey.Value))
                .Select(tag => new TagWithDeletedMeeting(tag))
                .ToList<IResolvable>();
        }
    }

    internal class TagWithDeletedMeeting : IResolvable
    {
        private readonly Tag tag;
        
        public TagWithDeletedMeeting(Tag tag)
        {
            this.tag = tag ?? throw new ArgumentNullException(nameof(tag));
        }

        public List<IExecutable> Solutions
        {
            get 
            { 
                // Both solutions are rebuilt on every read, with DeleteTag listed first.
                return new List<IExecutable> { new DeleteTag(tag), new RemoveReferenceToMeeting(tag) };
            }
        }

        public override string ToString()
        {
            return $"Tag with name {tag.TagName} and TagKey {tag.Key} refers a missing meeting.";
        }
    }
}
