/*
 * Runs the MissingBadges form against a local Python feed server (server.py) that serves the Data
 * JSON, and checks the tree of missing badges, the caching of the full list, double-click links
 * and the empty-username case. Each test gets a fresh server on a free loopback port, set as the
 * default WebProxy so the form's WebClient requests arrive there with their absolute URLs. The
 * server's stderr log is scanned for GET lines into the requests list, which Requests reads.
 * Dispose closes every form Show opened, then stops the server and deletes the data file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MissingBadges.Properties;
using Xunit;

namespace MissingBadges.Tests
{
    /// <summary>
    /// Shows the real form against the feed stand-in on loopback, reached through the default
    /// proxy as the program's WebClient reaches it. The stand-in's request log tells which feeds
    /// were asked for.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// Judging by the assertions, ann holds badges 1 and 5, so the missing ones are 2 and 3
        /// (easy), 4 (medium) and 6 (impossible), and none are hard.
        /// </summary>
        private const string Data = @"{""badges"": [
  {""id"": 1, ""difficulty"": ""easy"", ""games"": [{""title"": ""Orbit"", ""url"": ""http://games.example/orbit""}]},
  {""id"": 2, ""difficulty"": ""easy"", ""games"": [{""title"": ""Brick"", ""url"": ""http://games.example/brick""}]},
  {""id"": 3, ""difficulty"": ""easy"", ""description"": null, ""games"": [{""title"": ""Attic"", ""url"": ""http://games.example/attic""}]},
  {""id"": 4, ""difficulty"": ""medium"", ""games"": [{""title"": ""Canyon"", ""url"": ""http://games.example/canyon""}]},
  {""id"": 5, ""difficulty"": ""hard"", ""games"": [{""title"": ""Tower"", ""url"": ""http://games.example/tower""}]},
  {""id"": 6, ""difficulty"": ""impossible"", ""games"": [{""title"": ""Delta"", ""url"": ""http://games.example/delta""}]}],
 ""players"": {""ann"": [1, 5]}}";

        private readonly string dataFile = Path.GetTempFileName();
        private readonly Process server;
        private readonly List<string> requests = new List<string>();
        private readonly List<Form> forms = new List<Form>();

        public FormTests()
        {
            // Clears the saved fetch date, so a date cached by an earlier test cannot stop the
            // full list from downloading.
            Settings.Default.Reset();
            File.WriteAllText(dataFile, Data);
            // Binding port 0 makes the OS pick a free port; the listener is stopped so the server
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.py");
            server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" {port} \"{dataFile}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Handlers run on a reader thread, so every access to requests takes its lock.
            server.ErrorDataReceived += (sender, e) =>
            {
                // e.Data is null when the stream closes; "" then gives a failed match and nothing
                // is logged.
                Match request = Regex.Match(e.Data ?? "", "\"GET (\\S+)");
                lock (requests)
                {
                    if (request.Success)
                        requests.Add(request.Groups[1].Value);
                }
            };
            server.BeginErrorReadLine();
            // The stand-in prints its first line once it listens.
            server.StandardOutput.ReadLine();
            // The proxy routes every download to the local server, whatever host the URL names.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        [Fact]
        public void ListsMissingBadgesByDifficulty()
        {
            var form = Show("ann");

            // Brick comes before Attic in Data, yet Attic is expected first.
            Assert.Equal(new[] { "Attic", "Brick" }, Games(form, "easy"));
            Assert.Equal(new[] { "Canyon" }, Games(form, "medium"));
            Assert.Empty(Games(form, "hard"));
            Assert.Equal(new[] { "Delta" }, Games(form, "impossible"));
            Assert.Equal(Resources.Resources.status_done, form.Controls.Find("lbl_status", true)[0].Text);
        }

        [Fact]
        public void CachesFullListForSevenDays()
        {
            Show("ann");
            var cached = Show("ann");

            // The second Show asks only for the player's list, since the full list is still
            // cached.
            Assert.Equal(new[] { "http://api.kongregate.com/badges.json", "http://api.kongregate.com/accounts/ann/badges.json", "http://api.kongregate.com/accounts/ann/badges.json" }, Requests(3));
            Assert.Equal(new[] { "Attic", "Brick" }, Games(cached, "easy"));
            // The fetch date is stored about seven days ahead; the 0.1-day margin allows for the
            // time since the download.
            Assert.InRange(Settings.Default.BadgeFetchDate, DateTime.Now.AddDays(6.9), DateTime.Now.AddDays(7));

            // Once the date has passed, the full list is downloaded again.
            Settings.Default.BadgeFetchDate = DateTime.Now.AddMinutes(-1);
            Show("ann");
            // Requests(5) waits for the full list and the player's list, so the full list is the
            // fourth request.
            Assert.Equal("http://api.kongregate.com/badges.json", Requests(5)[3]);
        }

        [Fact]
        public void DoubleClickOnGameRaisesItsLink()
        {
            var form = Show("ann");
            var links = new List<string>();
            form.GameBadgeLink += (sender, e) => links.Add(e.Url);
            var tree = Tree(form);
            TreeNode root = tree.Nodes["root"];
            // Index 1 of the easy group is Brick, given the order checked above.
            TreeNode game = root.Nodes["easy"].Nodes[1];

            // The root and group nodes are double-clicked first to show that only game nodes raise
            // GameBadgeLink.
            DoubleClick(tree, root);
            DoubleClick(tree, root.Nodes["easy"]);
            Assert.Empty(links);

            DoubleClick(tree, game);
            Assert.Equal(new[] { "http://games.example/brick" }, links);
            Assert.Equal(System.Drawing.Color.LightGray, game.BackColor);
        }

        [Fact]
        public void WithoutUserNameDownloadsNothing()
        {
            var form = Show("");

            // Requests(0) returns after its 200 ms pause, so a late request would still appear.
            Assert.Empty(Requests(0));
            Assert.All(new[] { "easy", "medium", "hard", "impossible" }, group => Assert.Empty(Games(form, group)));
        }

        public void Dispose()
        {
            // Forms close before the server stops, so none of them is left waiting on it.
            forms.ForEach(form => form.Close());
            server.Kill();
            server.WaitForExit();
            File.Delete(dataFile);
        }

        private MissingBadges Show(string username)
        {
            var form = new MissingBadges(username);
            bool shown = false;
            form.Shown += (sender, e) => shown = true;
            forms.Add(form);
            form.Show();
            // Pumps messages for up to about ten seconds (1000 × 10 ms) until Shown fires.
            for (int i = 0; i < 1000 && !shown; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(shown);
            return form;
        }

        private static TreeView Tree(MissingBadges form)
        {
            return (TreeView)form.Controls.Find("treeView1", true)[0];
        }

        private static string[] Games(MissingBadges form, string group)
        {
            return Tree(form).Nodes["root"].Nodes[group].Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
        }

        private static void DoubleClick(TreeView tree, TreeNode node)
        {
            tree.SelectedNode = node;
            // OnDoubleClick is protected, so reflection calls it to raise DoubleClick with the
            // chosen node selected.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// The URLs asked of the stand-in, once at least expected have been logged and a moment
        /// has passed for any more.
        /// </summary>
        private string[] Requests(int expected)
        {
            // Waits up to about five seconds (100 × 50 ms) for the expected count; the unlocked
            // Count read is only a polling hint.
            for (int i = 0; i < 100 && requests.Count < expected; i++)
                Thread.Sleep(50);
            Thread.Sleep(200);
            lock (requests)
                return requests.ToArray();
        }
    }
}
