/*
 * Checks IniFile against a temporary folder given as KERNEL32_DRIVE_C. Values written under
 * C:\ProgramData\HP\OfficeJet\NetworkDevices must read back through an IniFile made from the bare
 * model name, and a model without that folder must read as an empty string.
 */
using System;
using Ini;
using System.IO;
using Xunit;

namespace PSDrTelemetryWatch.Tests
{
    public class IniFileTests
    {
        private static readonly string Drive = Machine.Temp();

        static IniFileTests()
        {
            Environment.SetEnvironmentVariable("KERNEL32_DRIVE_C", Drive);
        }

        [Fact]
        public void WrittenValuesReadBackFromTheModelsIniFile()
        {
            Directory.CreateDirectory(Path.Combine(Drive, "ProgramData/HP/OfficeJet/NetworkDevices"));
            var ini = new IniFile(@"C:\ProgramData\HP\OfficeJet\NetworkDevices\device.ini");
            ini.IniWriteValue("Network", "IPAddress", "127.0.0.9");
            ini.IniWriteValue("Network", "Port", "9100");
            // Expected to overwrite the first IPAddress, because section and key names match
            // regardless of case.
            ini.IniWriteValue("network", "ipaddress", "127.0.0.2");
            Assert.Equal("127.0.0.2", new IniFile("OfficeJet").IniReadValue("Network", "IPAddress"));
            Assert.Equal("9100", new IniFile("OfficeJet").IniReadValue("Network", "Port"));
        }

        [Fact]
        public void ModelWithoutNetworkDevicesFolderReadsEmpty()
        {
            Assert.Equal("", new IniFile("NoSuchModel").IniReadValue("Network", "IPAddress"));
        }
    }
}
