/*
 * Finds department shares (Type 'D') whose ID matches no department and offers two fixes: delete
 * the share or assign it to another department. PerformCheck builds a set of department IDs, keeps
 * the 'D' shares missing from it, and hands each one with its own solution list to
 * UserShareWhereDepartmentDoesNotExist. That constructor rejects any list without an AutoDelete
 * solution. The reassignment fix receives the department list and the configured
 * DepartmentForAutoPreserve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks.Solutions;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CheckForUserShareWhereDepartmentDoesNotExist : ISingleSiteCheckable
    {
        private readonly Configuration configuration;

        public CheckForUserShareWhereDepartmentDoesNotExist(Configuration configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public string Name => "User Shares where Department does not exist";

        public List<IResolvable> PerformCheck(MeetingsAndLabelData dataToCheck)
        {
            if (dataToCheck is null)
                throw new ArgumentNullException(nameof(dataToCheck));

            // Distinct avoids the exception ToDictionary raises when two departments share an ID.
            var departmentIDs = dataToCheck.Departments
                .Select(department => department.DepartmentID)
                .Distinct()
                .ToDictionary(e => e, e => e);

            return dataToCheck.UserShares
                .Where(userShare => userShare.Type == 'D')
                .Where(userShare => !departmentIDs.ContainsKey(userShare.ID))
                .Select(userShare =>
                    new UserShareWhereDepartmentDoesNotExist(userShare, new List<IExecutable>
                    {
                        new DeleteUserShare(userShare),
                        new AssignUserShareToAnotherDepartment(userShare, dataToCheck.Departments,
                            configuration.DepartmentForAutoPreserve),
                    })).ToList<IResolvable>();
        }
    }

    internal class UserShareWhereDepartmentDoesNotExist : IResolvable
    {
        private readonly UserShare userShare;

        public UserShareWhereDepartmentDoesNotExist(UserShare userShare, List<IExecutable> solutions)
        {
            this.userShare = userShare ?? throw new ArgumentNullException(nameof(userShare));
            // The list is stored as given, not copied.
            Solutions = solutions ?? throw new ArgumentNullException(nameof(solutions));

            // Throws unless some solution has Type AutoDelete, so an empty list also fails.
            if (!Solutions.Where(s => s.Type == ExecutableType.AutoDelete).Any())
                throw new ArgumentException("At least one AutoDelete solution is required.");
        }

        public List<IExecutable> Solutions { get; private set; }

        public override string ToString()
        {
            // Any KeyType other than 'M' is reported as a tag, 'T' included.
            string type = userShare.KeyType == 'M' ? "meeting" : "tag";

            return $"The UserShare between {type} with key {userShare.Key} and department id {userShare.ID} refers a non existing department.";
        }
    }
}
