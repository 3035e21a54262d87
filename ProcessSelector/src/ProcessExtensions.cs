using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace ProcessSelector
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// Finds direct children through WMI Win32_Process by ParentProcessID. The list is empty
        /// when there are none. A child that exits before it is looked up is left out.
        /// </summary>
        public static IEnumerable<Process> GetChildProcesses(this Process process)
        {
            var children = new List<Process>();
            using (var mos = new ManagementObjectSearcher(String.Format("Select * From Win32_Process Where ParentProcessID={0}", process.Id)))
            using (var results = mos.Get())
            {
                foreach (ManagementObject mo in results)
                {
                    using (mo)
                    {
                        try
                        {
                            children.Add(Process.GetProcessById(Convert.ToInt32(mo["ProcessID"])));
                        }
                        catch (ArgumentException)
                        {
                            // The child exited after the query.
                        }
                    }
                }
            }

            return children;
        }
    }
}
