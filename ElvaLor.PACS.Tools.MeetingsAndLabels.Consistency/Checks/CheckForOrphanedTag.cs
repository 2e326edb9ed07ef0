/*
 * Reports tags whose UserID points to a user missing from the loaded users, each as an OrphanedTag
 * carrying its fixes. Tags without a UserID are public and are never checked. Every result offers
 * DeleteTag and AssignTagToAnotherUser, the latter given the user list and
 * configuration.UserLoginForAutoPreserve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;



namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForOrphanedTag : ISingleSiteCheckable
    {
        private readonly Configuration configuration;

        public CheckForOrphanedTag(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));  
        }

        public string Name { get { return "Orphaned Tags"; } }

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null) { throw new ArgumentNullException(nameof(dataToCheck)); }
            // Distinct keeps ToDictionary from throwing on a repeated user ID; the dictionary is
            // used only as a lookup set, so an empty user list makes every private tag an orphan.
            var userIDs = dataToCheck.Users.Select(user => user.UserID).Distinct().ToDictionary(e => e, e => e);
            // Select tags where creator does not exist, wrap in orphaned tag object
            return dataToCheck.Tags.Where(tag => tag.UserID.HasValue).
                Where(tag => !userIDs.ContainsKey(tag.UserID.Value)).Select(tag =>
                {
                    var solutions = new List<IExecutable> { new DeleteTag(tag), new AssignTagToAnotherUser(tag, dataToCheck.Users, configuration.UserLoginForAutoPreserve) };
                    
                    // Last resort to delete is to promote private to public in order to maintain connection

                    var existsInPublic = dataToCheck.Tags.Where(m => m.UserID == null).Any(m => m.TagName == tag.TagName);

                    // MakeTagPublic is offered only when no public tag already has this name, so a
                    // private tag named X is not promoted while a public X exists.
                    if (!existsInPublic)
                    {
                        solutions.Add(new MakeTagPublic(tag));
                    }
                    return new OrphanedTag(tag, solutions);
                }).ToList<IResolvable>();
        }
    }
}
