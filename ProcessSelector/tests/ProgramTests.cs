using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ProcessSelector.Tests
{
    /// <summary>
    /// Runs Program.Main against fake browsers: copies of sleep and sh under the names the code
    /// looks for, preloading a copy of a system library from a folder whose name is the module
    /// marker. All tests are in this one class so that they never run in parallel.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("selector").FullName;
        private readonly List<Process> started = new List<Process>();

        [Fact]
        public void ChromeFlash_ReturnsPidOfHost()
        {
            int pid = Start("flash", "chrome");

            Assert.Equal(pid, Run("-chrome"));
        }

        [Fact]
        public void ChromeUnity_ReturnsPidOfHost()
        {
            int pid = Start("webplayer_win", "chrome");

            Assert.Equal(pid, Run("-chrome", "-u"));
        }

        [Fact]
        public void HostWithoutMarkerModule_ReturnsZero()
        {
            Start("flash", "chrome");
            Start(null, "opera");

            Assert.Equal(0, Run("-chrome", "-u"));
            Assert.Equal(0, Run("-opera"));
        }

        [Fact]
        public void OperaFlash_AcceptsNpswfModule()
        {
            int pid = Start("NPSWF", "opera");

            Assert.Equal(pid, Run("-opera"));
        }

        [Fact]
        public void FirefoxFlash_FollowsPluginContainerAndFlashChildren()
        {
            int leaf = Start(null, "firefox", "plugin-container", "FlashPlayer", "FlashHost");

            Assert.Equal(leaf, Run("-firefox"));
        }

        [Fact]
        public void FirefoxUnity_ReturnsPluginContainerWithModule()
        {
            int container = Start("webplayer_win", "firefox", "plugin-container");

            Assert.Equal(container, Run("-firefox", "-u"));
        }

        [Fact]
        public void Errors_ReturnMinusOne()
        {
            Assert.Equal(-1, Run("-u"));

            // Without a plugin-container child the Flash lookup throws.
            Start(null, "firefox");
            Assert.Equal(-1, Run("-firefox"));
        }

        public void Dispose()
        {
            foreach (Process process in started)
            {
                process.Kill(true);
                process.WaitForExit();
            }
            Directory.Delete(dir, true);
        }

        private static int Run(params string[] args)
        {
            return (int)typeof(Strings).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        private string Copy(string program, string name)
        {
            string path = Path.Combine(dir, name);
            File.Copy(program, path, true);
            return path;
        }

        /// <summary>
        /// Starts names[0] with each further name as the child of the one before: copies of sh,
        /// the last a copy of sleep. With a marker, all of them preload a copy of libm from a
        /// folder of that name. Returns the PID of the last once it runs with that library loaded.
        /// </summary>
        private int Start(string marker, params string[] names)
        {
            var info = new ProcessStartInfo(Copy(names.Length > 1 ? "/bin/sh" : "/bin/sleep", names[0]));
            for (int i = 1; i < names.Length; i++)
            {
                // sh -c '"$@" & wait' runs the rest of its arguments as a child and waits for it.
                foreach (string argument in new[] { "-c", "\"$@\" & wait", "parent" })
                {
                    info.ArgumentList.Add(argument);
                }
                info.ArgumentList.Add(Copy(i < names.Length - 1 ? "/bin/sh" : "/bin/sleep", names[i]));
            }
            info.ArgumentList.Add("60");
            if (marker != null)
            {
                string library = File.ReadLines("/proc/self/maps").Select(l => l.Split(' ').Last()).First(p => p.EndsWith("/libm.so.6"));
                Directory.CreateDirectory(Path.Combine(dir, marker));
                info.Environment["LD_PRELOAD"] = Copy(library, Path.Combine(marker, "libm.so.6"));
            }
            started.Add(Process.Start(info));

            for (int tries = 0; tries < 100; tries++)
            {
                foreach (Process process in Process.GetProcessesByName(names.Last()))
                {
                    if (marker == null || File.ReadAllText($"/proc/{process.Id}/maps").Contains(marker))
                    {
                        return process.Id;
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException(names.Last() + " did not start");
        }
    }
}
