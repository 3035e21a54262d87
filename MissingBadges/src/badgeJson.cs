using System.Collections.Generic;

namespace MissingBadges
{
    /// <summary>
    /// A badge feed, wrapped as {"badges": [...]}. The full list gives each badge its number in
    /// id, a player's list gives each earned badge's number in badge_id.
    /// </summary>
    public class badgeJson
    {
        public List<badge> badges { get; set; }
    }

    public class badge
    {
        public int id { get; set; }
        public int badge_id { get; set; }
        public string difficulty { get; set; }
        public List<game> games { get; set; }
    }

    public class game
    {
        public string title { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// Takes two badges for the same one when their numbers agree, whichever of id and badge_id
    /// carries it.
    /// </summary>
    public class BadgeEqualityComparer : IEqualityComparer<badge>
    {
        public bool Equals(badge x, badge y)
        {
            return Number(x) == Number(y);
        }

        public int GetHashCode(badge obj)
        {
            return Number(obj);
        }

        private static int Number(badge b)
        {
            return b.id != 0 ? b.id : b.badge_id;
        }
    }
}
