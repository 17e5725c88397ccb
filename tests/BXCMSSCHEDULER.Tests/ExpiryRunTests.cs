/*
 * Runs the scheduler program end to end against a prepared database and a local HTTP service that
 * answers cache-clear requests. It then checks the execution log, the content rows and which boxes
 * the service cleared. Each test works in its own temporary copy of the test output, whose config
 * is pointed at the test database and password before any run. Load must come before Run, and
 * Cleared stops the service, so it can be read once per test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

namespace BXCMSSCHEDULER.Tests
{
    // Each case runs BXCMSSCHEDULER.exe under mono as its scheduler does, from a copy of its output
    // folder, against the bxcms_test database (db/setup.sh bxcms_test) and the site-service
    // stand-in of stubs/ on two loopback ports.
    public class ExpiryRunTests : IDisposable
    {
        /// <summary>
        /// The service listens on PREV and PROD only. NOBODY is a port with no listener.
        /// </summary>
        private const string PREV = "http://127.0.0.1:8181/";
        private const string PROD = "http://127.0.0.1:8182/";
        private const string NOBODY = "http://127.0.0.1:8189/";
        /// <summary>
        /// Given both to the service and as the program's LOGON_NAME setting, so password checks
        /// pass unless a test overwrites it.
        /// </summary>
        private const string PASSWORD = "test-global-password";

        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string db;
        private readonly Process stub;

        public ExpiryRunTests()
        {
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            // Keeps the server and credentials of the copied setting and replaces only the
            // database name.
            MySqlConnectionStringBuilder cs = new MySqlConnectionStringBuilder(Setting("BXCMS", null));
            cs.Database = "bxcms_test";
            db = cs.ConnectionString;
            Setting("BXCMS", db);
            Setting("LOGON_NAME", PASSWORD);

            stub = Process.Start(new ProcessStartInfo("mono", "SiteService.exe " + PASSWORD + " " + PREV + " " + PROD)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The service prints its 'listening on' line after Start, so waiting for it keeps the
            // first run's requests from being refused.
            stub.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            if (!stub.HasExited)
            {
                stub.Kill();
            }
            stub.WaitForExit();
            Directory.Delete(dir, true);
        }

        // Reads a setting of the copied BXCMSSCHEDULER.exe.config, and writes it when value is not null
        // or, when remove is also set, removes the whole entry instead.
        private string Setting(string name, string value, bool remove = false)
        {
            string path = Path.Combine(dir, "BXCMSSCHEDULER.exe.config");
            XDocument doc = XDocument.Load(path);
            // Single throws if the entry is missing or duplicated, so a setting removed earlier in
            // the same test cannot be read again.
            XElement setting = doc.Descendants("setting").Single(s => (string)s.Attribute("name") == name);
            XElement element = setting.Element("value");
            if (value != null)
            {
                element.Value = value;
                if (remove)
                {
                    setting.Remove();
                }
                doc.Save(path);
            }
            return element.Value;
        }

        // Box 1 on the given services, with two expired items (1 published and deployed, 2
        // published only) and one (3) not yet expired.
        private void Load(string prev, string prod)
        {
            // Both tables are emptied first, so each test starts from the same three rows. Items 1
            // and 2 expired a day ago and item 3 expires a day from now, by the database clock.
            using (MySqlConnection conn = new MySqlConnection(db))
            using (MySqlCommand cmd = new MySqlCommand("DELETE FROM content; DELETE FROM box;" +
                " INSERT INTO box VALUES (1, @prev, @prod);" +
                " INSERT INTO content VALUES (1, 1, 1, TRUE, TRUE, NOW() - INTERVAL 1 DAY, NULL)," +
                " (2, 1, 1, TRUE, FALSE, NOW() - INTERVAL 1 DAY, NULL), (3, 1, 1, TRUE, TRUE, NOW() + INTERVAL 1 DAY, NULL)", conn))
            {
                cmd.Parameters.AddWithValue("@prev", prev);
                cmd.Parameters.AddWithValue("@prod", prod);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        private List<string> Rows()
        {
            List<string> rows = new List<string>();
            using (MySqlConnection conn = new MySqlConnection(db))
            using (MySqlCommand cmd = new MySqlCommand("SELECT content_id, status, is_published, is_deployed, op_usr_id FROM content ORDER BY content_id", conn))
            {
                conn.Open();
                using (MySqlDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // Convert.ToString turns a NULL op_usr_id into an empty string, so the
                        // untouched item 3 reads as '3 1 True True ' with a trailing space.
                        rows.Add(string.Join(" ", Enumerable.Range(0, rd.FieldCount).Select(i => Convert.ToString(rd.GetValue(i)))));
                    }
                }
            }
            return rows;
        }

        // One run of the program; returns the lines of its execution.log without their time.
        private string[] Run()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(dir, "BXCMSSCHEDULER.exe")) { UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process.Start(start).WaitForExit();
            // Each line is cut after its first ': ', dropping the leading time so the expected
            // text can be compared exactly.
            return File.ReadAllLines(Path.Combine(dir, "execution.log")).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToArray();
        }

        // What the stand-in printed of the boxes it cleared.
        private string[] Cleared()
        {
            // ReadToEnd returns only once the output ends, so the service is killed first.
            stub.Kill();
            return stub.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void RunUnpublishesAndUndeploysOnlyExpiredContent()
        {
            Load(PREV, PROD);

            // Item 1 was published and deployed, so it is logged twice. Item 2 was only published.
            // Item 3 is not expired and never appears.
            Assert.Equal(new[]
            {
                "Item ID 1 has been un-published.",
                "Item ID 1 has been un-deplopyed.",
                "Item ID 2 has been un-published.",
                "2 item(s) has been un-published. 1 item(s) has been un-deployed."
            }, Run());
            // 11 and 7 are PI.UNDEPLOYED and PI.UNPUBLISHED. Item 1 ends at 11 because its
            // undeploy is logged after its unpublish, and both of its flags are cleared.
            Assert.Equal(new[] { "1 11 False False SYSTEM_SCHEDULER", "2 7 False False SYSTEM_SCHEDULER", "3 1 True True " }, Rows());
            // Each status change clears box 1 on the matching service: preview for an unpublish,
            // production for an undeploy, hence PREV, PROD, PREV.
            Assert.Equal(new[] { "cleared box 1 on " + PREV, "cleared box 1 on " + PROD, "cleared box 1 on " + PREV }, Cleared());

            // A second run finds nothing, because the cleared flags take the items out of the
            // expired list.
            Assert.Equal("0 items has been processed processed.", Run().Last());
        }

        // The database on a port nobody answers, or no BXCMS entry, so the default of MySettings
        // (dbserver.example) is used.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UnreachableDatabaseLogsTheFailureOnly(bool withoutSetting)
        {
            Load(PREV, PROD);
            // Port 1 is expected to refuse connections. When withoutSetting is true, the entry is
            // dropped altogether instead.
            Setting("BXCMS", db + ";Port=1", withoutSetting);

            Assert.Equal(new[] { "Unable to connect to any of the specified MySQL hosts." }, Run());
            Assert.Equal(new[] { "1 1 True True ", "2 1 True False ", "3 1 True True " }, Rows());
        }

        [Theory]
        [InlineData(NOBODY, PASSWORD, "URL " + NOBODY + "cms/?rtype=clear&box_id=1 is inaccessible")]
        [InlineData(PREV, "wrong-password", "wrong password for service call " + PREV + "cms/?rtype=clear&box_id=1")]
        [InlineData(PREV, "", "Global system password is not set")]
        public void FailedCacheClearIsLoggedAndTheItemStillCounted(string service, string password, string failure)
        {
            Load(service, service);
            Setting("LOGON_NAME", password);

            string[] log = Run();

            // The failure line comes first, and each item is still reported as changed, with a
            // note that its cache was not cleared.
            Assert.Equal(failure, log[0]);
            Assert.Contains("Item ID 1 has been un-published. Fail to clear preview site service cache.", log);
            Assert.Contains("Item ID 1 has been un-deplopyed. Fail to clear deployement site service cache.", log);
            Assert.Equal("2 item(s) has been un-published. 1 item(s) has been un-deployed.", log.Last());
            // None of the three cases gets an 'ok' from the service, so it prints no cleared line.
            Assert.Empty(Cleared());
        }
    }
}
