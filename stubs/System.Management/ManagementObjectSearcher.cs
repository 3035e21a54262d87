// Stand-in for WMI (System.Management) on machines that have none, such as Linux. It holds only
// what ProcessExtensions.GetChildProcesses calls, and answers the one query it sends
// ("Select * From Win32_Process Where ParentProcessID=<pid>") from the parent-PID field of
// /proc/<pid>/stat. Its objects hold nothing to release, so Dispose does nothing.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        /// <summary>
        /// Runs the query against /proc. Only Win32_Process filtered by ParentProcessID is known.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            var match = Regex.Match(query, @"^\s*Select\s+\*\s+From\s+Win32_Process\s+Where\s+ParentProcessID\s*=\s*(\d+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new NotSupportedException("Query not supported: " + query);
            }

            uint parentId = uint.Parse(match.Groups[1].Value);
            var found = new List<ManagementObject>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                if (!uint.TryParse(Path.GetFileName(dir), out uint processId))
                {
                    continue;
                }

                string stat;
                try
                {
                    stat = File.ReadAllText(Path.Combine(dir, "stat"));
                }
                catch (IOException)
                {
                    // The process ended while the list was read.
                    continue;
                }

                // "pid (comm) state ppid ...": comm may hold spaces and parentheses, so the fields
                // are counted from the last ')'.
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                if (uint.Parse(fields[1]) == parentId)
                {
                    found.Add(new ManagementObject(processId));
                }
            }

            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(uint processId)
        {
            properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "ProcessID", processId }
            };
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }

        public void Dispose()
        {
        }
    }
}
