/*
 * Calls TelemetryWatch's rules directly inside the test process, against a copy of stubs/registry
 * that the static constructor selects through MONO_REGISTRY_PATH before any test runs. The tests
 * cover when a listed device is due, how booking updates retires entries and finally deletes the
 * list and the task, parsing of an older LEDM schema, port address types and queue-name trimming.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using HPDiagnosticCoreLib;
using Microsoft.Win32;
using Xunit;

namespace PSDrTelemetryWatch.Tests
{
    public class TelemetryWatchRuleTests
    {
        static TelemetryWatchRuleTests()
        {
            // Machine(null) copies stubs/registry without writing a device list, and every test
            // here shares that one copy.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", new Machine(null).Registry);
        }

        [Fact]
        public void UpdateIsNeededFifteenDaysAfterTheLastForListedDevicesOnly()
        {
            // Ages are whole days before today: 15 days is due, 14 is not, and an unlisted name is
            // not due.
            var devices = new List<TelemetryData> { Machine.Device("hp envy 6000", 15, 0), Machine.Device("hp officejet pro 8020", 14, 1) };
            Assert.True(TelemetryWatch.IsUpdateNeededForDevice(devices, "hp envy 6000"));
            Assert.False(TelemetryWatch.IsUpdateNeededForDevice(devices, "hp officejet pro 8020"));
            Assert.False(TelemetryWatch.IsUpdateNeededForDevice(devices, "hp laserjet m110w"));
        }

        [Fact]
        public void ThirdUpdateRetiresDeviceAndLastOneDeletesListAndTask()
        {
            // The envy entry, 15 days old with two updates, takes its third and is dropped; the
            // officejet entry, 3 days old, is not due and keeps 2.
            TelemetryWatch.UpdateRegistryDevice(new List<TelemetryData> { Machine.Device("hp envy 6000", 15, 2), Machine.Device("hp officejet pro 8020", 3, 2) });
            var left = RegistryReader.GetPatchAppliedDevices();
            Assert.Equal("hp officejet pro 8020", Assert.Single(left).DeviceName);
            Assert.Equal(2, left[0].NoOfUpdates);

            // Booking the last update of the only remaining entry leaves no list, so the registry
            // value and the task's key are both expected to be gone.
            TelemetryWatch.UpdateRegistryDevice(new List<TelemetryData> { Machine.Device("hp officejet pro 8020", 15, 2) });
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\HP\HPPSDR").GetValue("PrinterOfflineFixAppliedDevices"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Schedule\TaskCache\Tree\HPPSDrTelemetryWatch"));
        }

        [Fact]
        public void OlderSchemaPageStillGivesModelNumberAndFirmware()
        {
            string page = Machine.Temp();
            Directory.CreateDirectory(Path.Combine(page, "DevMgmt"));
            // Replacing the prdcfgdyn2 prefix with prdcfgdyn gives the older schema's root
            // element, and the expected values stay the same.
            File.WriteAllText(Path.Combine(page, "DevMgmt", "ProductConfigDyn.xml"),
                File.ReadAllText($"{Machine.Top}/stubs/printer/DevMgmt/ProductConfigDyn.xml").Replace("prdcfgdyn2:ProductConfigDyn", "prdcfgdyn:ProductConfigDyn"));
            Process printer = Process.Start("python3", $"-m http.server 80 --bind 127.0.0.3 --directory \"{page}\"");
            // Gives the python server time to listen before the page is fetched from 127.0.0.3.
            System.Threading.Thread.Sleep(2000);
            HPDeviceEnumerator.AddDeviceData(new Device { IPAddress = "127.0.0.3" });
            printer.Kill();
            Assert.Equal(new[] { "HP OfficeJet Pro 8020 series", "1KR67A", "WBP2CN2045AR" },
                new[] { "dev_modelname", "dev_productnumber", "dev_fwrev" }.Select(x => WebgenDataManager._ledmDict[x]));
        }

        [Fact]
        public void PortTypeIsWsdIpv6OrIpv4()
        {
            Assert.Equal("WSD", DevicePing.CheckIpAddressType("WSD-b7222362169f.935da835-a418-5b49-b128-30f0d529b3bd"));
            Assert.Equal("TCP_IPV6", DevicePing.CheckIpAddressType("IP_2001:db8:102:4057:7359:b98e:3049:be84"));
            Assert.Equal("TCP_IPV4", DevicePing.CheckIpAddressType("IP_203.0.113.38"));
        }

        [Fact]
        public void NameOnlyDropsQueueSuffixes()
        {
            Assert.Equal("HP ENVY 6000 ", TelemetryWatch.GetNameOnlyFromPrinterName("HP ENVY 6000 (Network)"));
            Assert.Equal("HP ENVY 6000 ", TelemetryWatch.GetNameOnlyFromPrinterName("HP ENVY 6000 (Copy 2)"));
            Assert.Equal(" HP ENVY 6000", TelemetryWatch.GetNameOnlyFromPrinterName("Scan Only - HP ENVY 6000"));
        }
    }
}
