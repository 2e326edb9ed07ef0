using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    /// <summary>
    /// Groups tags by the pair of name and owner; a null owner is a public tag, so public tags with
    /// the same name form their own group.
    /// </summary>
    public class CheckForDuplicateTagsByNameAndOwner : ISingleSiteCheckable
    {
        private readonly Configuration configuration;

        public CheckForDuplicateTagsByNameAndOwner(Configuration configuration)
        {
            if (configuration == null) { throw new ArgumentNullException(nameof(configuration)); }
            this.configuration = configuration;
        }

        public string Name { get { return "Duplicate Tags by Name and Owner"; } }

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck == null) { throw new ArgumentNullException(nameof(dataToCheck)); }

            // Creates a list of entities that share name and owner, selects those with more than one entry
            // and wraps them into a Duplicate instance
            return dataToCheck.Tags.Aggregate(new Dictionary<Tuple<string, int?>, List<Tag>>(), (prod, next) =>
            {
                // Tuple compares by value, so two tags with the same name and the same UserID (or
                // both null) land in one bucket.
                var key = new Tuple<string, int?>(next.TagName, next.UserID);
                if (!prod.ContainsKey(key)) { prod[key] = new List<Tag>(); }

                prod[key].Add(next);
                return prod;
            }).Select(e => e.Value).Where(e => e.Count > 1).Select(e =>
            {
                // On solutions that automatically remove duplicates, we can not be sure which one remains after the operation,
                // so no further steps are taken.
                var deleteEntry = e.Select(tag => new DeleteTag(tag)).ToList<IExecutable>();

                // If it is not found as public tag in the whole database, we can make a private tag public so it can be merged
                // with a public tag counterpart = this therefore is a semi-automatic resolution
                var makeTagPublic = e.Where(tag => !dataToCheck.Tags.Where(t => !t.UserID.HasValue).Where(t => t.TagName == tag.TagName).Any()).Select(tag => new MakeTagPublic(tag))
                .ToList<IExecutable>();

                // Makes different owners out of duplicates - this again allows to merge without re-assigning tags.
                var assignTagToAnotherUser = e.Select(tag => new AssignTagToAnotherUser(tag, dataToCheck.Users, configuration.UserLoginForAutoPreserve)).ToList<IExecutable>();

                // For merging, we list one merge element per duplicate
                var mergeTags = new List<IExecutable> { new MergeTags(e) };

                // Every duplicate group gets at least one DeleteTag per member, which satisfies
                // the AutoDelete requirement checked in DuplicateTagsByNameAndOwner.
                var solutions = deleteEntry.Concat(makeTagPublic).Concat(assignTagToAnotherUser).Concat(mergeTags).ToList();
                // Groups with one tag were filtered out above, so the at-least-two rule of the
                // constructor holds here.
                return new DuplicateTagsByNameAndOwner(e, solutions);
            }).ToList<IResolvable>();
        }

        /// <summary>
        /// A group of two or more tags sharing name and owner, together with the fixes offered for
        /// it.
        /// </summary>
        private class DuplicateTagsByNameAndOwner : IResolvable
        {
            private readonly List<Tag> duplicateTags;

            public DuplicateTagsByNameAndOwner(List<Tag> duplicateTags, List<IExecutable> solutions)
            {
                if (duplicateTags == null) { throw new ArgumentNullException(nameof(duplicateTags)); }
                this.duplicateTags = duplicateTags;
                // A single tag is not a duplicate; callers must pass the whole group.
                if (this.duplicateTags.Count() < 2) { throw new ArgumentException("A list with at least two elements needs to be passed."); }

                Solutions = solutions ?? throw new ArgumentNullException(nameof(solutions));
                // Resolution code relies on an AutoDelete option always being present, so a
                // finding without one is rejected.
                if (!Solutions.Where(s => s.Type == ExecutableType.AutoDelete).Any()) { throw new ArgumentException("At least one AutoDelete solution is required."); }
            }

            public List<IExecutable> Solutions { get; private set; }

            public override string ToString()
            {
                // All members share the same owner, so the first tag stands for the group when
                // telling private from public.
                var typeAsString = duplicateTags.First().UserID.HasValue ? "Private" : "Public";
                return $"{typeAsString} Tag with name {duplicateTags.First().TagName} is {duplicateTags.Count()} times in the database.";
            }
        }
    }
}
