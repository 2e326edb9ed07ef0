/*
 * Reports a user share whose user id refers to no existing user, and carries the fixes supplied by
 * the caller. The constructor throws ArgumentException if none of the supplied solutions has type
 * AutoDelete.
 */
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    class UserShareWhereUserDoesNotExist : IResolvable
    {
        private readonly UserShare userShare;

        public UserShareWhereUserDoesNotExist(UserShare userShare, List<IExecutable> solutions)
        {
            this.userShare = userShare ?? throw new ArgumentNullException(nameof(userShare));
            Solutions = solutions ?? throw new ArgumentNullException(nameof(solutions));
            if (!Solutions.Where(s => s.Type == ExecutableType.AutoDelete).Any())
            {
                throw new ArgumentException("At least one AutoDelete solution is required.");
            }
        }

        /// <summary>
        /// Only the constructor assigns this, after the AutoDelete check has passed.
        /// </summary>
        public List<IExecutable> Solutions { get; private set; }

        public override string ToString()
        {
            // KeyType 'M' is reported as a meeting, and any other character as a tag.
            string type = (this.userShare.KeyType == 'M' ? "meeting" : "tag");
            return string.Format("The UserShare between {0} with key {1} and user id {2} refers a non existing user.", type, this.userShare.Key, this.userShare.ID);
        }
    }
}
