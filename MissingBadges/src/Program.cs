using System;
using System.Windows.Forms;

namespace MissingBadges
{
    static class Program
    {
        /// <summary>
        /// Shows the missing badges of the user named by the first argument. The host program
        /// opens each game link; here it is written to standard output.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var form = new MissingBadges(args.Length > 0 ? args[0] : string.Empty);
            form.GameBadgeLink += (sender, e) => Console.WriteLine(e.Url);
            Application.Run(form);
        }
    }
}
