/*
 * Shows the saved settings in a form, saves them back, and sends this machine's IPv4 address to
 * the tunnel broker. The address comes from Program.CUSTOMIP when that is set. Otherwise it is the
 * first dotted quad in the reply from the selected IP-check URL. Update now saves the form and
 * then always sends. A timer tick sends only when the address differs from p.ipaddr, the last
 * address the broker accepted, which is stored after a "good" or "nochg" reply.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TunnelBrokerUpdate
{
    /// <summary>
    /// Main window: the settings, and the tunnel's update
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Loaded in a field initializer, before the constructor body, so Prefs.Filename must
        /// already be set when a Form1 is created.
        /// </summary>
        internal Prefs p = Prefs.Load(Prefs.Filename);
        internal TextBox tunnelgid = new TextBox { Width = 300 }, userid = new TextBox { Width = 300 }, password = new TextBox { Width = 300, UseSystemPasswordChar = true };
        internal CheckBox useUpdateKey = new CheckBox { Text = "Use update key" }, autoUpdate = new CheckBox { Text = "Update every" }, checkUpdates = new CheckBox { Text = "Check for program updates" };
        internal ComboBox ipcheck = new ComboBox { Width = 300 };
        /// <summary>
        /// The limits keep the timer interval between 60000 ms (1 minute) and 600000000 ms (10000
        /// minutes), which stays above zero and fits in an int.
        /// </summary>
        internal NumericUpDown checkMinutes = new NumericUpDown { Minimum = 1, Maximum = 10000 };
        internal Label passwordLabel = new Label { Text = "Password:" }, ipaddr = new Label(), status = new Label();
        internal Timer timer = new Timer();

        public Form1()
        {
            Text = "Tunnel endpoint update " + About.Version;
            AutoSize = true;
            Button save = new Button { Text = "Save" }, update = new Button { Text = "Update now" };
            save.Click += (s, e) => SavePrefs();
            update.Click += (s, e) => UpdateNow();
            // The same password box holds either the password or the update key; UpdateTunnel
            // sends it as the password parameter either way.
            useUpdateKey.CheckedChanged += (s, e) => passwordLabel.Text = useUpdateKey.Checked ? "Update key:" : "Password:";
            timer.Tick += (s, e) => Tick();
            // Start runs only when the window is first shown, so constructing a Form1 without
            // showing it sends nothing.
            Shown += (s, e) => Start();
            TableLayoutPanel t = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
            // Controls fill the two columns row by row in pairs; empty Labels pad the left column
            // where a row has one control.
            t.Controls.AddRange(new Control[] { new Label { Text = "Tunnel ID:" }, tunnelgid, new Label { Text = "User ID:" }, userid, passwordLabel, password, new Label(), useUpdateKey,
                new Label { Text = "IP check URL:" }, ipcheck, autoUpdate, new FlowLayoutPanel { Controls = { checkMinutes, new Label { Text = "minutes" } } }, new Label(), checkUpdates,
                new Label { Text = "Last address sent:" }, ipaddr, new Label { Text = "Status:" }, status, save, update });
            foreach (Control c in t.Controls)
            {
                c.AutoSize = true;
                c.Anchor = AnchorStyles.Left;
            }
            Controls.Add(t);

            tunnelgid.Text = p.tunnelgid;
            userid.Text = p.userid;
            password.Text = p.password;
            useUpdateKey.Checked = p.UseUpdateKey;
            ipcheck.Items.AddRange(p.CheckRemoteIP.ToArray());
            // A stored index past the end of the list leaves nothing selected.
            if (p.ipcheck < p.CheckRemoteIP.Count)
                ipcheck.SelectedIndex = p.ipcheck;
            autoUpdate.Checked = p.autoUpdate;
            checkMinutes.Value = p.checkMinutes;
            checkUpdates.Checked = p.checkUpdates;
            ipaddr.Text = p.ipaddr;
            // Minutes to milliseconds: for example, 5 minutes gives 300000.
            timer.Interval = p.checkMinutes * 60000;
            timer.Enabled = p.autoUpdate;
        }

        /// <summary>Saves the controls' values; true if saved</summary>
        internal bool SavePrefs()
        {
            p.tunnelgid = tunnelgid.Text;
            p.userid = userid.Text;
            p.password = password.Text;
            p.UseUpdateKey = useUpdateKey.Checked;
            // The combo's text is used, so a URL typed in but not in the list still counts.
            string url = ipcheck.Text.Trim();
            // New URLs go into both the list and the combo, so their indexes stay aligned. Empty
            // text adds nothing, and IndexOf then gives -1, which FindAddress reports as "No IP
            // check URL".
            if (url != string.Empty && !p.CheckRemoteIP.Contains(url))
            {
                p.CheckRemoteIP.Add(url);
                ipcheck.Items.Add(url);
            }
            p.ipcheck = p.CheckRemoteIP.IndexOf(url);
            p.autoUpdate = autoUpdate.Checked;
            p.checkMinutes = (int)checkMinutes.Value;
            p.checkUpdates = checkUpdates.Checked;
            timer.Interval = p.checkMinutes * 60000;
            timer.Enabled = p.autoUpdate;
            // The status changes only on failure; a successful save leaves the previous status
            // shown.
            if (Prefs.Save(Prefs.Filename, p))
                return true;
            status.Text = "Could not save " + Prefs.Filename;
            return false;
        }

        /// <summary>This machine's IPv4 address, or null with the reason in the status</summary>
        internal string FindAddress()
        {
            // A non-empty custom address is returned as is, with no network call and no format
            // check.
            if (Program.CUSTOMIP != string.Empty)
                return Program.CUSTOMIP;
            if (p.ipcheck < 0 || p.ipcheck >= p.CheckRemoteIP.Count)
            {
                status.Text = "No IP check URL";
                return null;
            }
            string reply;
            try
            {
                reply = Utilities.GetWebClient().DownloadString(p.CheckRemoteIP[p.ipcheck]);
            }
            catch (Exception ex)
            {
                status.Text = "IP check: " + ex.Message;
                return null;
            }
            Match m = Regex.Match(reply, @"\b\d{1,3}(\.\d{1,3}){3}\b");
            if (m.Success)
                return m.Value;
            status.Text = "No address in the IP check's reply";
            return null;
        }

        /// <summary>Sends the address to the broker; keeps it if taken</summary>
        internal void UpdateTunnel(string address)
        {
            // Each value is URL-escaped and sent as a query parameter of a GET request.
            string url = Utilities.url_update + "?username=" + Uri.EscapeDataString(p.userid) + "&password=" + Uri.EscapeDataString(p.password)
                + "&hostname=" + Uri.EscapeDataString(p.tunnelgid) + "&myip=" + Uri.EscapeDataString(address);
            try
            {
                status.Text = Utilities.GetWebClient().DownloadString(url).Trim();
            }
            catch (Exception ex)
            {
                status.Text = ex.Message;
                return;
            }
            // Only an exact "good <address>" or "nochg <address>" counts as accepted. Any other
            // reply, such as "badauth", leaves p.ipaddr unchanged, so the next tick tries again.
            if (status.Text == "good " + address || status.Text == "nochg " + address)
            {
                p.ipaddr = ipaddr.Text = address;
                Prefs.Save(Prefs.Filename, p);
            }
        }

        /// <summary>
        /// Saves first so the current field values are used, then sends even when the address
        /// equals p.ipaddr.
        /// </summary>
        internal void UpdateNow()
        {
            SavePrefs();
            string address = FindAddress();
            if (address != null)
                UpdateTunnel(address);
        }

        /// <summary>
        /// Reads only p, not the controls, so unsaved edits don't apply here. Sends only when the
        /// address differs from the last accepted one.
        /// </summary>
        internal void Tick()
        {
            string address = FindAddress();
            if (address != null && address != p.ipaddr)
                UpdateTunnel(address);
        }

        private void Start()
        {
            // Startup mode runs one tick at once, because the timer's first tick comes only after
            // a full interval.
            if (Program.STARTUP)
            {
                WindowState = FormWindowState.Minimized;
                Tick();
            }
            if (!p.checkUpdates)
                return;
            // Null means the version server could not be reached. The tests show true when the
            // server reports "1.1" against version 1.0, and false when it reports "1.0".
            bool? newer = Utilities.CheckUpdates();
            if (newer == null)
                status.Text = "Version check: could not connect";
            else if (newer == true && MessageBox.Show("A newer version is available. Download it now?", Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
                Process.Start(Utilities.url_downloadurl);
        }
    }
}
