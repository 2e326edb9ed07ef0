/*
 * Finds user shares (Type 'U') whose ID matches no user and proposes two fixes for each: delete
 * the share or reassign it to another user. PerformCheck builds a set of user IDs, keeps the
 * unmatched user shares, and wraps each one in UserShareWhereUserDoesNotExist together with its
 * own solution list. The reassignment fix receives all users plus the configured
 * UserLoginForAutoPreserve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForUserShareWhereUserDoesNotExist : ISingleSiteCheckable
    {
        private readonly Configuration configuration;

        public CheckForUserShareWhereUserDoesNotExist(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string Name => "User Shares where User does not exist";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck is null)
                throw new ArgumentNullException(nameof(dataToCheck));

            // Distinct keeps ToDictionary from throwing if two users share an ID.
            var userIDs = dataToCheck.Users
                .Select(user => user.UserID)
                .Distinct()
                .ToDictionary(e => e, e => e);

            return dataToCheck.UserShares
                .Where(userShare => userShare.Type == 'U')
                .Where(userShare => !userIDs.ContainsKey(userShare.ID))
                .Select(userShare =>
                    new UserShareWhereUserDoesNotExist(userShare, new List<IExecutable>
                    {
                        new DeleteUserShare(userShare),
                        new AssignUserShareToAnotherUser(userShare, dataToCheck.Users,
                            configuration.UserLoginForAutoPreserve),
                    })).ToList<IResolvable>();
        } 
    }
}
