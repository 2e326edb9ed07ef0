/*
 * Finds shares whose KeyType 'M' marks them as meeting shares but whose Key matches no meeting,
 * and offers deletion as the only fix. PerformCheck builds a set of meeting keys, keeps the
 * unmatched meeting shares and wraps each one in UserShareWhereMeetingDoesNotExist. Shares of any
 * other KeyType are not examined here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForUserShareWhereMeetingDoesNotExist : ISingleSiteCheckable
    {
        public string Name => "User Shares where Meeting does not exist";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck is null)
                throw new ArgumentNullException(nameof(dataToCheck));

            // Distinct is required because ToDictionary throws on duplicate meeting keys.
            var meetingKeys = dataToCheck.Meetings
                .Select(meeting => meeting.Key)
                .Distinct()
                .ToDictionary(e => e, e => e);

            return dataToCheck.UserShares
                .Where(userShare => userShare.KeyType == 'M')
                .Where(userShare => !meetingKeys.ContainsKey(userShare.Key))
                .Select(userShare => new UserShareWhereMeetingDoesNotExist(userShare))
                .ToList<IResolvable>();
        }
    }

    internal class UserShareWhereMeetingDoesNotExist : IResolvable
    {
        private readonly UserShare userShare;

        public UserShareWhereMeetingDoesNotExist(UserShare userShare)
        {
            this.userShare = userShare ?? throw new ArgumentNullException(nameof(userShare));
        }

        public List<IExecutable> Solutions
        {
            // Each read returns a new list holding a new DeleteUserShare.
            get { return new List<IExecutable> { new DeleteUserShare(userShare) }; }
        }

        public override string ToString()
        {
            // Any Type other than 'U' is printed as department, because ID holds a user or
            // department ID depending on Type.
            string type = userShare.Type == 'U' ? "user" : "department";

            return $"The UserShare between meeting with key {userShare.Key} and {type} id {userShare.ID} refers a non existing meeting.";
        }
    }
}
