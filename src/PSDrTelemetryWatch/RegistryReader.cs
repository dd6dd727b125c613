/*
 * Keeps the tracked-device list as one JSON string value under an HKLM key. It reads that value,
 * writes it (creating the key if needed), deletes it, and counts registry printer entries whose
 * cleaned names match a device's cleaned name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace PSDrTelemetryWatch
{
    public static class RegistryReader
    {
        /// <summary>
        /// Returns an empty list when the value is absent, is not a string, or fails to
        /// deserialize.
        /// </summary>
        public static List<TelemetryData> GetPatchAppliedDevices()
        {
            List<TelemetryData> PatchAppliedDevices = new List<TelemetryData>();
            try
            {
                var keyValue = GetRegValue(Registry.LocalMachine, Constants.REGPATH_NAME, Constants.PSDr_TELEMETRY_PATCH_APPLIED_DEVICES);
                if (keyValue != null)
                {
                    // The cast requires a string value; any other registry kind throws and is
                    // caught above.
                    PatchAppliedDevices = JsonConvert.DeserializeObject<List<TelemetryData>>((string)keyValue);
                }
            }
            catch (Exception)
            {
            }
            return PatchAppliedDevices;
        }

        public static void SetPatchAppliedDevices(List<TelemetryData> deviceData)
        {
            // The whole list is serialized and replaces the previous value in a single write.
            string teleDataJson = JsonConvert.SerializeObject(deviceData);
            SetRegistryValue(Registry.LocalMachine, Constants.REGPATH_NAME, Constants.PSDr_TELEMETRY_PATCH_APPLIED_DEVICES, teleDataJson, RegistryValueKind.String);
        }

        private static RegistryKey CheckForRegistrySubKey(RegistryKey key, string subKey)
        {
            // The subkey is opened writable, so the caller needs write access to HKLM even just to
            // read.
            return key.OpenSubKey(subKey, true);
        }

        private static object GetRegValue(RegistryKey key, string subKey, string keyName)
        {
            object value = null;
            RegistryKey i_key = CheckForRegistrySubKey(key, subKey);

            if (i_key != null)
            {
                value = i_key.GetValue(keyName);
            }

            return value;
        }
        /// <summary>
        /// The default value kind is DWord. SetPatchAppliedDevices passes String explicitly for its
        /// JSON.
        /// </summary>
        private static void SetRegistryValue(RegistryKey key, string subkey, string keyname, object value, RegistryValueKind RegVal = RegistryValueKind.DWord)
        {
            try
            {
                RegistryKey i_subkey = CheckForRegistrySubKey(key, subkey);
                if (i_subkey == null)
                {
                    // A missing key is created and written in one step. Any failure is swallowed.
                    key.CreateSubKey(subkey).SetValue(keyname,value,RegVal);
                    //if fails continue execution
                }
                else
                {
                    i_subkey.SetValue(keyname, value, RegVal);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when the key exists and DeleteValue succeeds. A missing value makes
        /// DeleteValue throw, which yields false.
        /// </summary>
        public static bool DeleteRegName(RegistryKey key, string subkey, string keyname)
        {
            bool Result = false;
            try
            {
                RegistryKey i_subkey = CheckForRegistrySubKey(key, subkey);
                if (i_subkey != null)
                {
                    i_subkey.DeleteValue(keyname);
                    Result = true;
                }
            }
            catch (Exception)
            {
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Counts subkeys under the Printers key whose cleaned name contains, or is contained in,
        /// the cleaned friendly name. For example, "Printer X (Copy 1)" and "Printer X" both match
        /// "Printer X", giving 2.
        /// </summary>
        public static int GetNoOfIconsForDeviceInRegistry(string friendlyName)
        {
            RegistryKey printersKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers");

            int NoOfIcons = 0;
            string printername;
            string deviceNameOnly = GetNameOnlyFromPrinterName(friendlyName);
            foreach (string name in printersKey.GetSubKeyNames())
            {
                printername = GetNameOnlyFromPrinterName(name);
                if (printername.Contains(deviceNameOnly) || deviceNameOnly.Contains(printername))
                {
                    NoOfIcons++;
                }
            }
            return NoOfIcons;
        }

        /// <summary>
        /// Strips fixed queue-name markers but leaves the surrounding spaces, so "Printer (NET)"
        /// becomes "Printer ". The regex only removes single-digit copies: "(Copy 1)" goes, "(Copy
        /// 10)" stays.
        /// </summary>
        public static string GetNameOnlyFromPrinterName(string printername)
        {
            printername = printername.Replace("Scan Only -", "");
            printername = printername.Replace("-DO NOT DELETE", "");
            printername = printername.Replace("DO NOT DELETE - Needed for", "");
            printername = printername.Replace("(NET)", "");
            printername = printername.Replace("(Network)", "");
            printername = System.Text.RegularExpressions.Regex.Replace(printername, @"\(Copy [0-9]\)", string.Empty);

            return printername;
        }

    }
}
