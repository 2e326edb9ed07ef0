/*
 * Finds tags that share the same non-null Guid and reports each group together with a fixed set of
 * solutions. PerformCheck skips tags without a Guid, groups the rest by Guid value and keeps
 * groups of two or more. For each group it builds per-tag delete, make-public, reassign and
 * new-Guid actions, plus one merge of the whole group, in that order. The configuration supplies
 * the login that is passed to every reassignment action. The resolvable's constructor rejects any
 * solution list that has no AutoDelete entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForDuplicateTagsByGUID : ISingleSiteCheckable
    {
        private readonly Configuration configuration;

        public CheckForDuplicateTagsByGUID(Configuration configuration)
        {
            // Null is rejected here because PerformCheck reads UserLoginForAutoPreserve for every
            // duplicate group.
            this.configuration = configuration ?? throw new ArgumentNullException("configuration");
        }

        public string Name => "Duplicate Tags by GUID";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null)
                throw new ArgumentNullException("dataToCheck");

            // Tags without a Guid are filtered out first, because next.Guid.Value would throw on
            // them.
            return dataToCheck.Tags.Where(tag => tag.Guid.HasValue).Aggregate(new Dictionary<Guid, List<Tag>>(), (prod, next) =>
            {
                if (!prod.ContainsKey(next.Guid.Value))
                {
                    prod[next.Guid.Value] = new List<Tag>();
                }

                prod[next.Guid.Value].Add(next);
                return prod;
            }).Select(e => e.Value).Where(e => e.Count > 1).Select(e =>
                {
                    List<IExecutable> deleteTags = e.Select(tag => new DeleteTag(tag)).ToList<IExecutable>();
                    List<IExecutable> assignNewGUIDs = e.Select(tag => new AssignNewGuidToTag(tag)).ToList<IExecutable>();
                    // A tag gets a MakeTagPublic action only if no tag in the whole data set with
                    // a null UserID already has its TagName. For example, if an ownerless tag
                    // named "Review" exists, no duplicate named "Review" is offered this action.
                    List<IExecutable> convertToPublic = e.Where(tag => !dataToCheck.Tags.Where(t => !t.UserID.HasValue).Where(t => t.TagName == tag.TagName).Any())
                        .Select(tag => new MakeTagPublic(tag)).ToList<IExecutable>();
                    // Every tag in the group gets its own reassignment, which receives the full
                    // user list and the configured login.
                    List<IExecutable> assignToAnotherUser = e.Select(tag => new AssignTagToAnotherUser(tag, dataToCheck.Users, configuration.UserLoginForAutoPreserve)).ToList<IExecutable>();
                    // Merge is a single action over the whole group, unlike the per-tag actions
                    // built above.
                    List<IExecutable> mergeTags = new List<IExecutable> { new MergeTags(e) };
                    List<IExecutable> solutions = deleteTags.Concat(convertToPublic).Concat(assignToAnotherUser).Concat(assignNewGUIDs).Concat(mergeTags).ToList<IExecutable>();

                    return new DuplicateTagsByNameAndOwner(e, solutions);
                }
            ).ToList<IResolvable>();
        }

        private class DuplicateTagsByNameAndOwner : IResolvable
        {
            private readonly List<Tag> duplicateTags;

            public DuplicateTagsByNameAndOwner(List<Tag> duplicateTags, List<IExecutable> solutions)
            {
                this.duplicateTags = duplicateTags ?? throw new ArgumentNullException("duplicateTags");

                if (this.duplicateTags.Count < 2)
                {
                    throw new ArgumentException("A list with at least two elements needs to be passed.");
                }

                this.Solutions = solutions ?? throw new ArgumentNullException("solutions");

                // Construction throws unless at least one solution reports Type AutoDelete. Which
                // actions report that type is decided by their own classes.
                if (!this.Solutions.Where(s => s.Type == ExecutableType.AutoDelete).Any())
                {
                    throw new ArgumentException("At least one AutoDelete solution is required.");
                }
            }

            public List<IExecutable> Solutions { get; private set; }

            public override string ToString()
            {
                // Guid.Value is present for groups built by PerformCheck, since only tags that
                // have a Guid are grouped.
                return String.Format("Tag with Guid {0} is {1} times in the database.", this.duplicateTags.First().Guid.Value, this.duplicateTags.Count);
            }
        }
    }

}
