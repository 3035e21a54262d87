/*
 * Shows which badges a user lacks, grouped by difficulty in a tree, and raises GameBadgeLink with
 * a game's url when a badge is double-clicked. When the form is first shown, LoadBadges reads the
 * full badge list from the settings cache (or fetches it) and fetches the user's list every time.
 * It rewrites bare null literals as 0, wraps each array as a badges object and deserializes both.
 * It adds the badges found only in the full list under four difficulty nodes. The double-click
 * handler looks up the clicked title in that same full list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using MissingBadges.Properties;
using MissingBadges.Resources;

namespace MissingBadges
{
    public class MissingBadges : Form
    {
        /// <summary>
        /// Full badge list set by LoadBadges; the double-click lookup reads it, so it is null until
        /// a load has run.
        /// </summary>
        private badgeJson badgesall;
        private badgeJson badgeuser;
        /// <summary>
        /// Raised by SelectGame; with no subscribers a double-click only recolours the node.
        /// </summary>
        public event BadgeEventHandler GameBadgeLink;
        private IContainer components;
        private TreeView treeView1;
        private TableLayoutPanel tableLayoutPanel1;
        private Label lbl_status;
        /// <summary>
        /// Stays empty with the parameterless constructor, which makes Shown skip loading and
        /// leaves just the five fixed nodes.
        /// </summary>
        private string username = string.Empty;
        // Matches a JSON string whole or the null literal, so that only the literal becomes 0
        // and titles and links keep their text.
        private static readonly Regex NullLiteral = new Regex(@"""(?:[^""\\]|\\.)*""|null");

        public MissingBadges()
        {
            InitializeComponent();
        }

        public MissingBadges(string username)
        {
            InitializeComponent();
            this.username = username;
        }

        /// <summary>
        /// LoadBadges runs on the UI thread and blocks the message loop, so both Update calls force
        /// the new status to paint at once.
        /// </summary>
        private void setStatus(string s)
        {
            lbl_status.Text = s;
            lbl_status.Update();
            Update();
        }

        /// <summary>Handles the Load event of the MissingBadges control.</summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void MissingBadges_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs after the form is first displayed, so the window and status label are visible while
        /// the blocking load runs.
        /// </summary>
        private void MissingBadges_Shown(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(username))
                return;
            LoadBadges();
        }

        private void LoadBadges()
        {
            setStatus(Resources.Resources.status_loadingbadges);
            Cursor.Current = Cursors.WaitCursor;
            var badgeListTxt = string.Empty;
            // The default BadgeFetchDate is already past, so the first run fetches; afterwards the
            // cached text is reused until seven days after the last fetch.
            if (Settings.Default.BadgeFetchDate < DateTime.Now ||
                string.IsNullOrEmpty(Settings.Default.BadgeListFull))
            {
                BadgeLoader.getList(Resources.Resources.URI_allbadges, out badgeListTxt);
                // Example: {"title":"null run","x":null} becomes {"title":"null run","x":0},
                // because the quoted title is matched whole and kept.
                badgeListTxt = NullLiteral.Replace(badgeListTxt, m => m.Value == "null" ? "0" : m.Value);
                // The wrapped text is what gets cached, so the cached branch must not wrap it
                // again.
                badgeListTxt = "{\"badges\":" + badgeListTxt + "}";
                // If saving fails, a message is shown but parsing still uses the freshly fetched
                // text.
                try
                {
                    Settings.Default.BadgeListFull = badgeListTxt;
                    Settings.Default.BadgeFetchDate = DateTime.Now.AddDays(7);
                    Settings.Default.Save();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "badge Cache Error");
                }
            }
            else
            {
                badgeListTxt = Settings.Default.BadgeListFull;
            }

            var jsSerializerAll = new JavaScriptSerializer();
            badgesall = jsSerializerAll.Deserialize<badgeJson>(badgeListTxt);

            // The user's list is never cached; the @USERNAME token in the address is replaced by
            // the name.
            BadgeLoader.getList(Resources.Resources.URI_userbadges.Replace("@USERNAME", username), out badgeListTxt);
            badgeListTxt = NullLiteral.Replace(badgeListTxt, m => m.Value == "null" ? "0" : m.Value);
            badgeListTxt = "{\"badges\":" + badgeListTxt + "}";
            var jsSerializerUser = new JavaScriptSerializer();
            badgeuser = jsSerializerUser.Deserialize<badgeJson>(badgeListTxt);

            setStatus(Resources.Resources.status_parsingMissingBadges);
            treeView1.BeginUpdate();
            // Except yields distinct badges of the full list that the comparer finds absent from
            // the user's list. Difficulty matching is case-sensitive, so any other value is
            // dropped. Sorting and node text read games[0]. Nodes are found by the names given in
            // InitializeComponent.
            foreach (var badge in
                badgesall.badges.Except(badgeuser.badges, new BadgeEqualityComparer())
                    .Where(bs => bs.difficulty.Equals("easy"))
                    .OrderBy(badge => badge.games[0].title))
                treeView1.Nodes["root"].Nodes["easy"].Nodes.Add(badge.games[0].title);

            foreach (var badge in
                badgesall.badges.Except(badgeuser.badges, new BadgeEqualityComparer())
                    .Where(bs => bs.difficulty.Equals("medium"))
                    .OrderBy(badge => badge.games[0].title))
                treeView1.Nodes["root"].Nodes["medium"].Nodes.Add(badge.games[0].title);

            foreach (var badge in
                badgesall.badges.Except(badgeuser.badges, new BadgeEqualityComparer())
                    .Where(bs => bs.difficulty.Equals("hard"))
                    .OrderBy(badge => badge.games[0].title))
                treeView1.Nodes["root"].Nodes["hard"].Nodes.Add(badge.games[0].title);

            foreach (var badge in
                badgesall.badges.Except(badgeuser.badges, new BadgeEqualityComparer())
                    .Where(bs => bs.difficulty.Equals("impossible"))
                    .OrderBy(badge => badge.games[0].title))
                treeView1.Nodes["root"].Nodes["impossible"].Nodes.Add(badge.games[0].title);

            treeView1.EndUpdate();
            setStatus(Resources.Resources.status_done);
            Cursor.Current = Cursors.Default;
        }


        private void treeView1_DoubleClick(object sender, EventArgs e)
        {
            var selectedNode = ((TreeView) sender).SelectedNode;
            // Root is level 0 and categories are level 1, so only badge nodes at level 2 act.
            if (selectedNode.Level < 2)
                return;

            // Matches on the first game's title, so when two badges share that title the first one
            // in the full list wins.
            var selectedbadge =
                badgesall.badges.Where(b => b.games[0].title.Equals(selectedNode.Text)).FirstOrDefault();
            SelectGame(selectedbadge.games[0].url);
            // Gray marks nodes already opened; it is never reset.
            selectedNode.BackColor = Color.LightGray;
        }

        private void SelectGame(string url)
        {
            if (GameBadgeLink == null)
                return;
            GameBadgeLink(this, new BadgeEventArgs(url));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var easyNode = new TreeNode("Easy Badges");
            var mediumNode = new TreeNode("Medium Badges");
            var hardNode = new TreeNode("Hard Badges");
            var impossibleNode = new TreeNode("Impossible Badges");
            var rootNode = new TreeNode("Missing badges", new[] {easyNode, mediumNode, hardNode, impossibleNode});
            var resources = new ComponentResourceManager(typeof(MissingBadges));
            treeView1 = new TreeView();
            tableLayoutPanel1 = new TableLayoutPanel();
            lbl_status = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.SetColumnSpan(treeView1, 2);
            treeView1.Dock = DockStyle.Fill;
            treeView1.Location = new Point(3, 43);
            treeView1.Name = "treeView1";
            easyNode.Name = "easy";
            easyNode.Text = "Easy Badges";
            mediumNode.Name = "medium";
            mediumNode.Text = "Medium Badges";
            hardNode.Name = "hard";
            hardNode.Text = "Hard Badges";
            impossibleNode.Name = "impossible";
            impossibleNode.Text = "Impossible Badges";
            rootNode.Name = "root";
            rootNode.Text = "Missing badges";
            treeView1.Nodes.AddRange(new[] {rootNode});
            treeView1.Size = new Size(278, 196);
            treeView1.TabIndex = 0;
            treeView1.DoubleClick += treeView1_DoubleClick;

            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Controls.Add(treeView1, 0, 1);
            tableLayoutPanel1.Controls.Add(lbl_status, 0, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.Size = new Size(284, 262);
            tableLayoutPanel1.TabIndex = 1;

            lbl_status.AutoSize = true;
            lbl_status.BackColor = Color.White;
            lbl_status.BorderStyle = BorderStyle.Fixed3D;
            tableLayoutPanel1.SetColumnSpan(lbl_status, 2);
            lbl_status.Dock = DockStyle.Fill;
            lbl_status.Location = new Point(3, 0);
            lbl_status.Name = "lbl_status";
            lbl_status.Size = new Size(278, 40);
            lbl_status.TabIndex = 1;
            lbl_status.Text = "label1";
            lbl_status.TextAlign = ContentAlignment.MiddleCenter;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 262);
            Controls.Add(tableLayoutPanel1);
            Icon = (Icon) resources.GetObject("$this.Icon");
            Name = "MissingBadges";
            Text = "MissingBadges";
            Load += MissingBadges_Load;
            Shown += MissingBadges_Shown;
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }

        public delegate void BadgeEventHandler(object sender, BadgeEventArgs e);
    }
}
