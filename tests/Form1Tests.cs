/*
 * Tests Form1 against a local BrokerStub on port 8091, which serves the update, IP-check and
 * version URLs. xUnit builds a new instance for each test, so every test gets a fresh temp prefs
 * file with USER/KEY/TUNNEL and a running stub. Dispose then stops the stub and deletes the file.
 * Forms are created but never shown, so Start never runs.
 */
using System;
using System.IO;
using Xunit;

namespace TunnelBrokerUpdate
{
    public class Form1Tests : IDisposable
    {
        private const string Url = "http://127.0.0.1:8091/";
        private BrokerStub stub = new BrokerStub(8091, "USER", "KEY", "TUNNEL", "1.1");

        public Form1Tests()
        {
            // Must be set before any Form1 is created, since Form1 loads this file in a field
            // initializer.
            Prefs.Filename = Path.GetTempFileName();
            Prefs.Save(Prefs.Filename, new Prefs { userid = "USER", password = "KEY", tunnelgid = "TUNNEL", CheckRemoteIP = { Url + "ip" } });
            Utilities.url_update = Url + "nic/update";
            Program.CUSTOMIP = string.Empty;
            stub.Start();
        }

        public void Dispose()
        {
            stub.Stop();
            File.Delete(Prefs.Filename);
        }

        [Fact]
        public void SavedSettingsShowInNewWindow()
        {
            Form1 f = new Form1();
            f.useUpdateKey.Checked = false;
            f.checkMinutes.Value = 7;
            // A URL typed into the combo is added on save, so a second window shows it selected.
            f.ipcheck.Text = Url + "other";
            Assert.True(f.SavePrefs());
            Assert.Equal("Password:", f.passwordLabel.Text);
            Assert.Equal(7 * 60000, f.timer.Interval);
            Form1 g = new Form1();
            Assert.Equal(Url + "other", g.ipcheck.Text);
            Assert.Equal(7, g.checkMinutes.Value);
            // A malformed file must load with defaults (5 minutes) and still save. A missing file
            // also yields defaults, with the update key on.
            File.WriteAllText(Prefs.Filename, "<Prefs><broken");
            f = new Form1();
            Assert.Equal(5, f.checkMinutes.Value);
            Assert.True(f.SavePrefs());
            Assert.True(Prefs.Load(Prefs.Filename + ".missing").UseUpdateKey);
        }

        [Fact]
        public void UpdateNowSendsCheckedAddress()
        {
            Form1 f = new Form1();
            f.UpdateNow();
            Assert.Equal("good 127.0.0.1", f.status.Text);
            Assert.Equal("127.0.0.1", new Form1().ipaddr.Text);
            f.p.ipaddr = string.Empty;
            f.UpdateNow();
            Assert.Equal("nochg 127.0.0.1", f.status.Text);
            Assert.Equal("127.0.0.1", f.p.ipaddr);
            // UpdateNow saves "WRONG" into p before sending, so the broker answers "badauth" and
            // the stored address stays unchanged.
            f.password.Text = "WRONG";
            Program.CUSTOMIP = "192.0.2.7";
            f.UpdateNow();
            Assert.Equal("badauth", f.status.Text);
            Assert.Equal("127.0.0.1", f.p.ipaddr);
        }

        [Fact]
        public void CustomAddressIsSentAndReplyWithoutAddressSendsNothing()
        {
            Program.CUSTOMIP = "192.0.2.7";
            new Form1().UpdateNow();
            Assert.Equal("192.0.2.7", stub.Address);
            Program.CUSTOMIP = string.Empty;
            Form1 f = new Form1();
            // This URL replies with the bare version "1.1", which contains no dotted quad, so
            // nothing is sent and the stub keeps the custom address.
            f.ipcheck.Text = Url + "currentver.php";
            f.UpdateNow();
            Assert.Equal("192.0.2.7", stub.Address);
        }

        [Fact]
        public void TickSendsOnlyChangedAddress()
        {
            Form1 f = new Form1();
            // An equal stored address makes Tick send nothing; a different one makes it send
            // 127.0.0.1.
            f.p.ipaddr = "127.0.0.1";
            f.Tick();
            Assert.Equal(string.Empty, stub.Address);
            f.p.ipaddr = "192.0.2.7";
            f.Tick();
            Assert.Equal("127.0.0.1", stub.Address);
        }

        [Fact]
        public void CheckUpdatesComparesVersion()
        {
            Utilities.url_checkversion = Url + "currentver.php";
            Assert.True(Utilities.CheckUpdates());
            stub.Stop();
            // The stub's version is fixed at construction, so a new stub on the same port is
            // needed to answer "1.0".
            stub = new BrokerStub(8091, "USER", "KEY", "TUNNEL", "1.0");
            stub.Start();
            Assert.False(Utilities.CheckUpdates());
            // Nothing listens on port 1, so the check cannot connect and returns null.
            Utilities.url_checkversion = "http://127.0.0.1:1/";
            Assert.Null(Utilities.CheckUpdates());
        }
    }
}
