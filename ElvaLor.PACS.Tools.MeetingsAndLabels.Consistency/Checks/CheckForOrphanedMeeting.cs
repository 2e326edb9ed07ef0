/*
 * Finds meetings whose BaseTagUserID names a user missing from the loaded users and wraps each in
 * an OrphanedMeeting with its possible fixes. Meetings with no BaseTagUserID are public and are
 * never reported. Each result offers deletion and reassignment to another user, with
 * configuration.UserLoginForAutoPreserve passed to the reassignment. Making the meeting public is
 * added only when no public meeting has the same base tag name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForOrphanedMeeting : ISingleSiteCheckable
    {
        private readonly Configuration configuration;

        public CheckForOrphanedMeeting(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string Name { get { return "Orphaned Meetings"; } }

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null) { throw new ArgumentNullException(nameof(dataToCheck)); }
            // Distinct is needed because ToDictionary throws on a repeated key; the dictionary
            // serves only as a lookup set of known user IDs.
            var userIDs = dataToCheck.Users.Select(user => user.UserID).Distinct().ToDictionary(e => e, e => e);
            // Select meetings where creator does not exist, wrap in orphaned meeting object
            return dataToCheck.Meetings.Where(meeting => meeting.BaseTagUserID.HasValue)
                .Where(meeting => !userIDs.ContainsKey(meeting.BaseTagUserID.Value)).Select(meeting =>
                {
                    var solutions = new List<IExecutable> { new DeleteMeeting(meeting), new AssignMeetingToAnotherUser(meeting, dataToCheck.Users, configuration.UserLoginForAutoPreserve) };
                    // Last resort to delete is to promote private to public in order to maintain connection
                    var equalsBaseTagCounterpartExistingInPublicSlot = (from m in dataToCheck.Meetings 
                                                                        where m.BaseTagUserID == null 
                                                                        where meeting.BaseTagName == m.BaseTagName
                                                                        select m).Any();
                    // The candidate never matches itself, since its BaseTagUserID is set. Example:
                    // an orphan named X owned by user 7, with a public meeting X present, gets two
                    // solutions instead of three.
                    if (!equalsBaseTagCounterpartExistingInPublicSlot)
                    {
                        solutions.Add(new MakeMeetingPublic(meeting));
                    }
                    return new OrphanedMeeting(meeting, solutions);
            }).ToList<IResolvable>();
        }
    }
}
