/*
 * Picks the process id of a browser's plugin host from command-line switches. Main chooses the
 * browser and the Unity or Flash search. Chrome and Opera are matched by the modules their own
 * processes load, and Firefox by plugin-container children found through GetChildProcesses. Main
 * returns -1 when no browser switch is given or a search throws, while the helpers return 0 when
 * nothing matches.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace ProcessSelector
{
    class Program
    {

        #region Main method

        /// <summary>
        /// The entry point of the Main Method
        /// </summary>
        /// <param name="args">The array with the parameters of the Main Method</param>
        /// <returns>Returns an integer with the pid</returns>
        static int Main(string[] args)
        {
            // Stays -1 when none of the three browser switches is in args, so running with only -u
            // gives -1.
            int processId = -1;
            try
            {
                // Switches are matched whole and case-sensitively, and Chrome is tested before
                // Opera and Opera before Firefox, so with both -chrome and -firefox only Chrome is
                // searched.
                if (args.Contains(Strings.ARG_CHROME))
                {
                    if (args.Contains(Strings.ARG_UNITY))
                    {
                        processId = GetUnityProcess(Strings.PROCESS_NAME_CHROME);
                    }
                    else
                    {
                        processId = GetFlashProcess(Strings.PROCESS_NAME_CHROME);
                    }
                }
                else if (args.Contains(Strings.ARG_OPERA))
                {
                    if (args.Contains(Strings.ARG_UNITY))
                    {
                        processId = GetUnityProcess(Strings.PROCESS_NAME_OPERA);
                    }
                    else
                    {
                        processId = GetFlashProcess(Strings.PROCESS_NAME_OPERA);
                    }
                }
                else if (args.Contains(Strings.ARG_FIREFOX))
                {
                    if (args.Contains(Strings.ARG_UNITY))
                    {
                        processId = GetUnityProcess(Strings.PROCESS_NAME_FIREFOX);
                    }
                    else
                    {
                        processId = GetFlashProcess(Strings.PROCESS_NAME_FIREFOX);
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions from the searches end here as -1, such as access being denied when
                // reading another process's modules, or First finding nothing on the Firefox Flash
                // path.
                processId = -1;
            }

            return processId;
        }

        /// <summary>
        /// Returns the id of the first process of the named browser with a module path containing
        /// webplayer_win, or 0 when none has one or the name is not chrome, opera or firefox.
        /// </summary>
        internal static int GetUnityProcess(string processName)
        {
            if (processName.Equals(Strings.PROCESS_NAME_CHROME))
            {

                Process[] processes = Process.GetProcessesByName(Strings.PROCESS_NAME_CHROME);
                foreach (Process p in processes)
                {
                    // Module paths are compared case-sensitively, and reading Modules of a process
                    // that can't be opened throws, which is left to Main's catch.
                    var moduleName = p.Modules.Cast<ProcessModule>().Where(j => j.FileName.Contains("webplayer_win")).Select(j => j.FileName).FirstOrDefault();

                    //If the Child process has not the dll webplayer_win the moduleName is null
                    if (!String.IsNullOrEmpty(moduleName))
                    {
                        return p.Id;
                    }
                }
            }
            else if (processName.Equals(Strings.PROCESS_NAME_OPERA))
            {
                Process[] processes = Process.GetProcessesByName(Strings.PROCESS_NAME_OPERA);
                foreach (Process p in processes)
                {
                    var moduleName = p.Modules.Cast<ProcessModule>().Where(j => j.FileName.Contains("webplayer_win")).Select(j => j.FileName).FirstOrDefault();

                    //If the Child process has not the dll webplayer_win the moduleName is null
                    if (!String.IsNullOrEmpty(moduleName))
                    {
                        return p.Id;
                    }
                }
            }
            else if (processName.Equals(Strings.PROCESS_NAME_FIREFOX))
            {
                Process[] processes = Process.GetProcessesByName(Strings.PROCESS_NAME_FIREFOX);
                foreach (Process p in processes)
                {
                    // Firefox is searched one level down: only direct children named
                    // plugin-container, found through WMI, are checked, and the child's id is
                    // returned rather than the firefox process's.
                    var childProcesses = p.GetChildProcesses().Where(pp => pp.ProcessName.Equals("plugin-container"));
                    foreach (Process child in childProcesses)
                    {
                        var moduleName = child.Modules.Cast<ProcessModule>().Where(j => j.FileName.Contains("webplayer_win")).Select(j => j.FileName).FirstOrDefault();

                        //If the Child process has not the dll webplayer_win the moduleName is null
                        if (!String.IsNullOrEmpty(moduleName))
                        {
                            return child.Id;
                        }

                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the id of a process hosting Flash for the named browser, or 0 when none is
        /// found; unlike GetUnityProcess it also handles iexplore.
        /// </summary>
        internal static int GetFlashProcess(string processName)
        {
            if (processName.Equals(Strings.PROCESS_NAME_CHROME))
            {
                Process[] processes = Process.GetProcessesByName(Strings.PROCESS_NAME_CHROME);
                foreach (Process p in processes)
                {
                    // Chrome matches only a lowercase flash in a module path, while Opera also
                    // accepts NPSWF.
                    var moduleName = p.Modules.Cast<ProcessModule>().Where(j => j.FileName.Contains("flash")).Select(j => j.FileName).FirstOrDefault();

                    //If the Child process has not the dll flash the moduleName is null
                    if (!String.IsNullOrEmpty(moduleName))
                    {
                        return p.Id;
                    }
                }
            }

            else if (processName.Equals(Strings.PROCESS_NAME_OPERA))
            {
                Process[] processes = Process.GetProcessesByName(Strings.PROCESS_NAME_OPERA);
                foreach (Process p in processes)
                {
                    var moduleName = p.Modules.Cast<ProcessModule>().Where(j => j.FileName.Contains("NPSWF") || j.FileName.Contains("flash")).Select(j => j.FileName).FirstOrDefault();

                    //If the Child process has not the dll flash the moduleName is null
                    if (!String.IsNullOrEmpty(moduleName))
                    {
                        return p.Id;
                    }
                }
            }

            else if (processName.Equals(Strings.PROCESS_NAME_FIREFOX))
            {
                Process[] processes = Process.GetProcessesByName(Strings.PROCESS_NAME_FIREFOX);
                foreach (Process p in processes)
                {
                    // Walks two levels below firefox: the first plugin-container child, then its
                    // first child whose name contains Flash, then that one's children. First
                    // throws when a level is empty, which Main reports as -1.
                    var childProcesses = p.GetChildProcesses().Where(pp => pp.ProcessName.Equals("plugin-container")).First().GetChildProcesses();
                    var flashChildProcesses = childProcesses.Where(pp => pp.ProcessName.Contains("Flash")).First().GetChildProcesses();
                    // Ids are ints, so FirstOrDefault gives 0 when the last level has no Flash
                    // process.
                    var pid = flashChildProcesses.Where(pp => pp.ProcessName.Contains("Flash")).Select(pp => pp.Id).FirstOrDefault();

                    // Returns after the first firefox process, so others are never examined; with
                    // no firefox running the loop is skipped and 0 is returned.
                    return pid;
                }
            }
            else if (processName.Equals(Strings.PROCESS_NAME_INTERNETEXPLORER))
            {
                Process[] processes = Process.GetProcesses();
                // Scans every running process, not only iexplore ones, for a name containing both
                // Flash and ActiveX.
                var pid = processes.Where(pp => pp.ProcessName.Contains("Flash") && pp.ProcessName.Contains("ActiveX")).Select(pp => pp.Id).FirstOrDefault();

                return pid;
            }

            return 0;
        }

        #endregion
    }
}
