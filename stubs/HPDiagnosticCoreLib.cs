// Stand-in for HPDiagnosticCoreLib, HP's device library (a COM library on Windows): the printers are the
// subkeys of this machine's Printers registry key, and a device's LEDM pages are fetched over HTTP.
using System.Collections.Generic;
using System.Net;
using Microsoft.Win32;

namespace HPDiagnosticCoreLib
{
    public interface IDevice
    {
        string FriendlyName { get; }
        bool Installed { get; }
        string Port { get; }
        string ModelName { get; }
        string ContainerID { get; }
        string HardwareID { get; }
        string IPAddress { get; }
    }

    public class Device : IDevice
    {
        public string FriendlyName { get; set; }
        public bool Installed { get; set; }
        public string Port { get; set; }
        public string ModelName { get; set; }
        public string ContainerID { get; set; }
        public string HardwareID { get; set; }
        public string IPAddress { get; set; }
    }

    public class DeviceCollection
    {
        private readonly List<IDevice> _devices = new List<IDevice>();

        public int Count
        {
            get { return _devices.Count; }
        }

        public IDevice this[int index]
        {
            get { return _devices[index - 1]; }
        }

        internal void Add(IDevice device)
        {
            _devices.Add(device);
        }
    }

    public interface IHPDeviceEnumerator
    {
        DeviceCollection StartEnumeration();
    }

    public class HPDeviceEnumeratorClass : IHPDeviceEnumerator
    {
        public DeviceCollection StartEnumeration()
        {
            var devices = new DeviceCollection();
            using (RegistryKey printers = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers"))
            {
                foreach (string name in printers.GetSubKeyNames())
                {
                    using (RegistryKey printer = printers.OpenSubKey(name))
                    {
                        devices.Add(new Device
                        {
                            FriendlyName = name,
                            Installed = true,
                            Port = (string)printer.GetValue("Port"),
                            ModelName = (string)printer.GetValue("ModelName"),
                            IPAddress = (string)printer.GetValue("IPAddress"),
                            HardwareID = (string)printer.GetValue("HardwareID"),
                            ContainerID = (string)printer.GetValue("ContainerID")
                        });
                    }
                }
            }
            return devices;
        }
    }

    public enum AdvInfoActionType
    {
        ADV_INFO_QUERY_DEVICE_V4
    }

    public interface IHardwareDiagnosticCore
    {
        void GetAdvancedPrinterData(IDevice device, AdvInfoActionType action);
        void GetDeviceXml(string path, IDevice device, out string xml);
    }

    public class CoHardwareDiagnosticCoreClass : IHardwareDiagnosticCore
    {
        public void GetAdvancedPrinterData(IDevice device, AdvInfoActionType action)
        {
            // The caller reads nothing that this query fills in.
        }

        public void GetDeviceXml(string path, IDevice device, out string xml)
        {
            using (var client = new WebClient())
            {
                xml = client.DownloadString("http://" + device.IPAddress + path);
            }
        }
    }
}
