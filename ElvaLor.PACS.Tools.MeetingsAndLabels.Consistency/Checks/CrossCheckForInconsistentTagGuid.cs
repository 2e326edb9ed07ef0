/*
 * Finds tags that have the same owner login and tag name in more than one database but carry
 * different GUIDs, and wraps each such group in a TagWithInconsistentGuid. Each dataset's tags are
 * keyed by (login, tag name) through that dataset's own user table, because user ids differ
 * between systems. The keyed tags from all datasets are then merged into one dictionary. A group
 * is reported only if it spans at least two connection strings and at least two distinct GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaLor.PACS.Tools.MeetingsAndLabels.Model;

namespace ElvaLor.PACS.Tools.MeetingsAndLabels.Consistency.Checks
{
    public class CrossCheckForInconsistentTagGuid : ICrossSiteCheckable
    {
        public string Name => "Tags with differend GUIDs across systems";

        public List<IResolvable> PerformCheck(List<MeetingsAndLabelData> dataToCheck)
        {
            if (dataToCheck == null)
            {
                throw new ArgumentNullException(nameof(dataToCheck));
            }

            return dataToCheck
                .SelectMany(data =>
                {
                    // ToDictionary throws if one dataset lists the same UserID twice.
                    var userIdToLogin = data.Users.ToDictionary(user => user.UserID, user => user.Login);
                    return data.Tags
                        .Where(tag => tag.Guid.HasValue)
                        .Where(tag => !tag.UserID.HasValue || userIdToLogin.ContainsKey(tag.UserID.Value))
                        .Select(tag => (Key: (Login: tag.UserID.HasValue ? userIdToLogin[tag.UserID.Value] : null, TagName: tag.TagName), Tag: tag));
                })
                .Aggregate(new Dictionary<(string Login, string TagName), List<Tag>>(), (map, next) =>
                {
                    if (map.ContainsKey(next.Item1))
                    {
                        map[next.Item1].Add(next.Item2);
                    } else
                    {
                        map[next.Item1] = new List<Tag> { next.Item2 }; 
                    }
                    return map;
                })
                .Where(e => e.Value.Select(tag => tag.OriginDatabase.ConnectionString).Distinct().Count() > 1)
                .Where(e => e.Value.Select(tag => tag.Guid.Value).Distinct().Count() > 1)
                .Select(e => e.Value)
                .Select(tagsList => new TagWithInconsistentGuid(tagsList))
                .ToList<IResolvable>();
        }
    }
}
