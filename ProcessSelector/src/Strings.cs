/*
 * Holds the fixed strings the program matches against: command-line switches, browser process
 * names and window and browser titles, plus a browser enum.
 */
using System;

namespace ProcessSelector
{
    /// <summary>
    /// Class that contains all the String values used on the application
    /// </summary>
    public static class Strings
    {

        #region String MainParams

        /// <summary>
        /// Main looks for switches in args with exact, case-sensitive comparison, so -Chrome or
        /// /chrome selects nothing and Main returns -1.
        /// </summary>
        public static readonly string ARG_CHROME = "-chrome";
        public static readonly string ARG_OPERA = "-opera";
        public static readonly string ARG_FIREFOX = "-firefox";
        public static readonly string ARG_UNITY = "-u";
        public static readonly string ARG_FLASH = "-f";

        #endregion
        #region String Window Titles

        public static readonly string WINDOW_TITLE_CHROME = "Google Chrome";
        public static readonly string WINDOW_TITLE_OPERA = "Opera";
        public static readonly string WINDOW_TITLE_FIREFOX = "Mozilla Firefox";
        public static readonly string WINDOW_TITLE_IE = "Navigation Bar";

        #endregion
        #region String Browser Titles

        public static readonly string BROWSER_TITLE_CHROME = "Google Chrome";
        public static readonly string BROWSER_TITLE_OPERA = "Opera";
        public static readonly string BROWSER_TITLE_FIREFOX = "Mozilla Firefox";
        public static readonly string BROWSER_TITLE_IE = "Internet Explorer";

        #endregion
        #region Process Names

        /// <summary>
        /// Passed to Process.GetProcessesByName, which takes names without the .exe extension, and
        /// compared with Equals in Program's search methods, so only these exact values lead to a
        /// search.
        /// </summary>
        public static readonly string PROCESS_NAME_CHROME = "chrome";
        public static readonly string PROCESS_NAME_OPERA = "opera";
        public static readonly string PROCESS_NAME_FIREFOX = "firefox";
        public static readonly string PROCESS_NAME_INTERNETEXPLORER = "iexplore";

        #endregion

        #region Browser List

        /// <summary>
        /// Members take the default values 0 to 4 in declared order, so reordering them changes
        /// their numbers.
        /// </summary>
        public enum BROWSER_LIST
        {
            CHROME,
            FIREFOX,
            INTERNETEXPLORER,
            OPERA,
            UNKNOWN
        }

        #endregion
    }
}
