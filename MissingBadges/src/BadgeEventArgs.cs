using System;

namespace MissingBadges
{
    /// <summary>
    /// The data of the GameBadgeLink event: the URL of the game whose node was double-clicked.
    /// </summary>
    public class BadgeEventArgs : EventArgs
    {
        public BadgeEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}
