using System.Net;
using System.Text;

namespace MissingBadges
{
    public static class BadgeLoader
    {
        /// <summary>
        /// Downloads the text at uri through the system's default proxy.
        /// </summary>
        public static void getList(string uri, out string text)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                text = client.DownloadString(uri);
            }
        }
    }
}
