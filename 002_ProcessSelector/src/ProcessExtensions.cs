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
        /// when there are none.
        /// </summary>
        public static IEnumerable<Process> GetChildProcesses(this Process process)
        {
            var children = new List<Process>();
            var mos = new ManagementObjectSearcher(String.Format("Select * From Win32_Process Where ParentProcessID={0}", process.Id));

            foreach (ManagementObject mo in mos.Get())
            {
                children.Add(Process.GetProcessById(Convert.ToInt32(mo["ProcessID"])));
            }

            return children;
        }
    }
}
