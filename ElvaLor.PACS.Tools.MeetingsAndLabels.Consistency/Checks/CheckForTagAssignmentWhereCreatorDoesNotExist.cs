/*
 * Finds tag assignments whose Creator is not the ID of any loaded user and wraps each in a
 * TagAssignmentWhereCreatorDoesNotExist. Unlike the tag and meeting checks, no assignment is
 * filtered out before the lookup. Each result offers deleting the assignment or changing its
 * creator, the latter given the user list and configuration.UserLoginForAutoPreserve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForTagAssignmentWhereCreatorDoesNotExist : ISingleSiteCheckable
    {
        private readonly Configuration configuration;

        public CheckForTagAssignmentWhereCreatorDoesNotExist(Configuration configuration)
        {
            if (configuration == null) { throw new ArgumentNullException(nameof(configuration)); }
            this.configuration = configuration;
        }

        public string Name { get { return "Tag Assignments where Creator does not exist"; } }

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null) { throw new ArgumentNullException(nameof(dataToCheck)); }
            // Distinct prevents ToDictionary from throwing on duplicate IDs; with an empty user
            // list every assignment is flagged.
            var userIDs = dataToCheck.Users.Select(user => user.UserID).Distinct().ToDictionary(e => e, e => e);
            // Select tag assignments where their creator doas not exist, wrap in unfulfilled tag assignment object
            return dataToCheck.TagAssignments.Where(tagAssignment => !userIDs.ContainsKey(tagAssignment.Creator)).
             Select(tagAssignment =>
             {
                 var solutions = new List<IExecutable> { new DeleteTagAssignment(tagAssignment), new ChangeCreatorOfTagAssignment(tagAssignment, dataToCheck.Users, configuration.UserLoginForAutoPreserve) };
                 return new TagAssignmentWhereCreatorDoesNotExist(tagAssignment, solutions);
             }).ToList<IResolvable>();
        }
    }
}
