using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PSDrTelemetryWatch.Tests
{
    // A machine of its own for one run of PSDrTelemetryWatch.exe: a copy of stubs/registry and of the program.
    public class Machine
    {
        /// <summary>
        /// Four folders above the test binaries; the stubs folder is found from here.
        /// </summary>
        public static readonly string Top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// Paths as folders under the registry copy's LocalMachine folder, each folder keeping its
        /// values in values.xml.
        /// </summary>
        public const string DevicesKey = "software/hp/hppsdr", TaskKey = "software/microsoft/windows nt/currentversion/schedule/taskcache/tree/hppsdrtelemetrywatch";
        public readonly string Registry = Temp(), Folder = Temp();
        public readonly string DevicesBefore, TaskBefore;
        public Process Process;

        public Machine(string devicesJson)
        {
            // WaitForExit makes sure the copy is complete before values.xml is written into it.
            Process.Start("cp", $"-r \"{Top}/stubs/registry/.\" \"{Registry}\"").WaitForExit();
            if (devicesJson != null)
            {
                // Saving replaces any values.xml at the devices key, so the JSON becomes its only
                // value; null keeps the stub registry's list.
                new XElement("values", new XElement("value", new XAttribute("name", "PrinterOfflineFixAppliedDevices"), new XAttribute("type", "string"), devicesJson))
                    .Save(Path.Combine(Registry, "LocalMachine", DevicesKey, "values.xml"));
            }
            DevicesBefore = Value(DevicesKey, "PrinterOfflineFixAppliedDevices");
            TaskBefore = Value(TaskKey, "StartBoundary");
        }

        public static string Temp()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        public static TelemetryData Device(string name, int daysAgo, int updates)
        {
            // Counted from today's midnight, so daysAgo is whole calendar days whatever time the
            // test runs.
            return new TelemetryData { DeviceName = name, LastUpdatedTime = DateTime.Now.Date.AddDays(-daysAgo), NoOfUpdates = updates };
        }

        public void Start(string proxy)
        {
            foreach (var file in new[] { "PSDrTelemetryWatch.exe", "Stubs.dll", "Newtonsoft.Json.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Folder, file));
            }
            var start = new ProcessStartInfo("mono", $"\"{Folder}/PSDrTelemetryWatch.exe\"") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            start.EnvironmentVariables["http_proxy"] = proxy;
            start.EnvironmentVariables["no_proxy"] = "127.0.0.2";
            Process = Process.Start(start);
        }

        public string Value(string key, string name)
        {
            string file = Path.Combine(Registry, "LocalMachine", key, "values.xml");
            // Null when the key has no values.xml or no value of that name.
            return File.Exists(file) ? XDocument.Load(file).Root.Elements("value").Where(x => (string)x.Attribute("name") == name).Select(x => x.Value).FirstOrDefault() : null;
        }

        public List<TelemetryData> DevicesNow()
        {
            return JsonConvert.DeserializeObject<List<TelemetryData>>(Value(DevicesKey, "PrinterOfflineFixAppliedDevices"));
        }
    }

    // The three runs go side by side, as each ends with EndProcess's minute.
    public class Runs : IDisposable
    {
        public readonly Machine NoDevices = new Machine("[]"), Offline = new Machine(null);
        public readonly Machine Telemetry = new Machine(JsonConvert.SerializeObject(new[]
        {
            Machine.Device("hp officejet pro 8020", 20, 1), Machine.Device("hp officejet pro 8020 fax", 20, 0),
            Machine.Device("hp laserjet m110w", 20, 0), Machine.Device("hp envy 6000", 3, 0)
        }));
        private readonly Process _printer, _site;

        public Runs()
        {
            _printer = Process.Start("python3", $"-m http.server 80 --bind 127.0.0.2 --directory \"{Machine.Top}/stubs/printer\"");
            _site = Process.Start("python3", $"\"{Machine.Top}/stubs/vendor_site.py\" 8643");
            System.Threading.Thread.Sleep(2000);
            NoDevices.Start("http://127.0.0.1:8643");
            // No server is started on 8644, so this run's web calls fail as if offline.
            Offline.Start("http://127.0.0.1:8644");
            Telemetry.Start("http://127.0.0.1:8643");
            foreach (var run in new[] { NoDevices, Offline, Telemetry })
            {
                // A run still going after 180000 ms is left running, and reading its ExitCode then
                // throws.
                run.Process.WaitForExit(180000);
            }
        }

        public void Dispose()
        {
            _printer.Kill();
            _site.Kill();
        }
    }

    public class TelemetryWatchRunTests : IClassFixture<Runs>
    {
        private readonly Runs _runs;

        public TelemetryWatchRunTests(Runs runs)
        {
            _runs = runs;
        }

        [Fact]
        public void NoDevicesRecordedDeletesTheTask()
        {
            Assert.Equal(0, _runs.NoDevices.Process.ExitCode);
            // TaskBefore shows the task existed before the run, so its absence afterwards is the
            // run's doing.
            Assert.NotNull(_runs.NoDevices.TaskBefore);
            Assert.Null(_runs.NoDevices.Value(Machine.TaskKey, "StartBoundary"));
        }

        [Fact]
        public void OfflinePostsNothingAndKeepsRegistryAndTask()
        {
            Machine run = _runs.Offline;
            Assert.Equal(0, run.Process.ExitCode);
            Assert.False(File.Exists(Path.Combine(run.Folder, "telemetry.jsonl")));
            Assert.Equal(run.DevicesBefore, run.Value(Machine.DevicesKey, "PrinterOfflineFixAppliedDevices"));
            Assert.Equal(run.TaskBefore, run.Value(Machine.TaskKey, "StartBoundary"));
        }

        [Fact]
        public void DueDeviceIsPostedBookedAndTaskRescheduled()
        {
            Machine run = _runs.Telemetry;
            Assert.Equal(0, run.Process.ExitCode);
            var posts = File.ReadAllLines(Path.Combine(run.Folder, "telemetry.jsonl")).Select(JObject.Parse).ToList();
            // Three entries are due but only two lines are expected: the survey form event, then
            // the LEDM data set.
            Assert.Equal(2, posts.Count);
            Assert.Equal("x-cscr_psdr_form_survey/1.0", (string)posts[0]["schema"]);
            Assert.Equal("Version 1.0.1  @Printer Name: HP OfficeJet Pro 8020 series @Port: TCP_IPV4 @HardwareId: usbprint\\hpofficejet_pro_80204c1e @ContainerId: {6c1d1e55-6c3c-11ea-9a56-a0481cb4f0a9}  @Number Of Icons: 2 @Number Of Print Nodes:2  @Number of Scan Nodes:1",
                (string)posts[0]["fields"]["webgen_prefilled_data"]);
            JToken ledm = posts[1]["data"];
            Assert.Equal("dev_detail_ledm", (string)posts[1]["name"]);
            Assert.Equal(new[] { "HP OfficeJet Pro 8020 series", "1KR67A", "WBP2CN2045AR" }, new[] { "dev_modelname", "dev_productnumber", "dev_fwrev" }.Select(x => (string)ledm[x]));
            foreach (var page in new[] { "ProductConfigDyn", "ProductUsageDyn", "ConsumableConfigDyn", "ProductLogsDyn" })
            {
                // Each hash is of the page file as served, written as upper-case hex without
                // dashes.
                byte[] sha1 = SHA1.Create().ComputeHash(File.ReadAllBytes($"{Machine.Top}/stubs/printer/DevMgmt/{page}.xml"));
                Assert.Equal(BitConverter.ToString(sha1).Replace("-", ""), (string)ledm[$"dev_ledm_{page.ToLower()}_sha1"]);
            }

            var devices = run.DevicesNow();
            // The three entries that were 20 days old each gain one update and today's date; the
            // envy entry, 3 days old, is untouched.
            Assert.Equal(new[] { 2, 1, 1, 0 }, devices.Select(x => x.NoOfUpdates));
            Assert.Equal(new[] { 0, 0, 0, 3 }, devices.Select(x => (int)(DateTime.Now.Date - x.LastUpdatedTime.Date).TotalDays));
            // The new task start is expected on the envy entry's last-update date, three days ago.
            Assert.Equal(DateTime.Now.Date.AddDays(-3), DateTime.Parse(run.Value(Machine.TaskKey, "StartBoundary")));
        }
    }
}
