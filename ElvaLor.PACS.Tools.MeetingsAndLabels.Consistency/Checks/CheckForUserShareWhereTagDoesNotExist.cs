/*
 * Finds tag shares (KeyType 'T') whose Key matches no tag and offers deletion as the only fix.
 * PerformCheck collects the existing tag keys, filters the tag shares against them and wraps each
 * orphan in UserShareWhereTagDoesNotExist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForUserShareWhereTagDoesNotExist : ISingleSiteCheckable
    {
        public string Name => "User Shares where Tag does not exist";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck is null)
                throw new ArgumentNullException(nameof(dataToCheck));

            // Keys are deduplicated first so ToDictionary cannot throw on a repeated tag key.
            var tagKeys = dataToCheck.Tags
                .Select(tag => tag.Key)
                .Distinct()
                .ToDictionary(e => e, e => e);

            return dataToCheck.UserShares
                .Where(userShare => userShare.KeyType == 'T')
                .Where(userShare => !tagKeys.ContainsKey(userShare.Key))
                .Select(userShare => new UserShareWhereTagDoesNotExist(userShare))
                .ToList<IResolvable>();
        }
    }

    internal class UserShareWhereTagDoesNotExist : IResolvable
    {
        private readonly UserShare userShare;
        
        public UserShareWhereTagDoesNotExist(UserShare userShare)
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
            // Type 'U' prints as user and every other value prints as department.
            string type = userShare.Type == 'U' ? "user" : "department";

            return $"The UserShare between tag with key {userShare.Key} and {type} id {userShare.ID} refers a non tag.";
        }
    }
}
