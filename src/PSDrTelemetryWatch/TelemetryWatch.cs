using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Threading;

using HPDiagnosticCoreLib;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;

namespace PSDrTelemetryWatch
{
    /// <summary>
    /// One run of the scheduled task. It posts telemetry for listed devices whose last update is at
    /// least 15 days old, then updates the registry and the task trigger.
    /// </summary>
    public static class TelemetryWatch
    {
        public static void Initiate()
        {
            bool IsDeviceUpdated = false;

            //Getting the devices which got updated for telemetry data for the 2nd time
            List<TelemetryData> PatchAppliedDevices = RegistryReader.GetPatchAppliedDevices();

            //Device doesnt have internet or no data is present exit the execution
            if (!DevicePing.IsInternetConnected() || !PatchAppliedDevices.Any())
            {
                //if no devices updated delete the scheduler based on the above condition
                if (!PatchAppliedDevices.Any())
                {
                    DeleteScheduler();
                }
                // EndProcess exits the process, so nothing below runs. When only the connection is
                // missing, the task and registry stay unchanged.
                EndProcess();
            }
            //Getting the printqueue collection to get some information of both the device info and device data
            List<PrintQueue> printqueueCollection = GetPrintQueueCollection();

            DeviceCollection deviceCollection = HPDeviceEnumerator.EnumerateHpPrinters();
            if (deviceCollection != null)
            {
                // The device collection is indexed from 1 up to Count inclusive.
                for (int i = 1; i <= deviceCollection.Count; i++)
                {
                    //Geting each device
                    var device = deviceCollection[i];
                    var printerName = device.FriendlyName;
                    // The cleaned name is used both to match registry entries and to count print
                    // queues.
                    var friendlyName = GetNameOnlyFromPrinterName(printerName);

                    //As we cannot get the description content for USB and Fax so skip them, and also skip if device is not installed
                    //Also skip the device if 15 days are not completed
                    if (!friendlyName.ToUpper().Contains("FAX") && device.Installed && !string.IsNullOrEmpty(device.Port) 
                        && !device.Port.ToUpper().Contains("USB") && !device.Port.ToUpper().Contains("192.168.223.1") 
                        && IsUpdateNeededForDevice(PatchAppliedDevices, friendlyName))
                    {
                        // Exact match on the uncleaned name. With no matching queue, the device's
                        // own port is used.
                        PrintQueue printQueue = printqueueCollection.Where(x => x.Name == device.FriendlyName).FirstOrDefault();
                        string printerDescription = string.IsNullOrEmpty(device.ModelName) ? device.FriendlyName : device.ModelName;
                        int NoOfIcons = RegistryReader.GetNoOfIconsForDeviceInRegistry(device.FriendlyName);
                        string port = printQueue != null ? printQueue.QueuePort.Name : device.Port;
                        string containerId = device.ContainerID;
                        string hardwareId = device.HardwareID;
                        string TCPType = DevicePing.CheckIpAddressType(port); // get IP address type

                        int totalPrintNodeCount = 0;
                        // Every queue whose name contains the cleaned name counts, including
                        // "(Copy n)" duplicates.
                        foreach (var node in printqueueCollection.Where(x => x.Name.Contains(friendlyName)))
                        {
                            totalPrintNodeCount++;
                        }

                        // For example, 3 print queues and 2 icons give 3 - 2 + 1 = 2 scan nodes.
                        int ScanNodes = totalPrintNodeCount - NoOfIcons + 1;
                        // The setter appends, so this text builds up until ClearData runs after
                        // the post.
                        WebgenDataManager.TelemetryDataString = string.Format("Version 1.0.1  @Printer Name: {0} @Port: {1} @HardwareId: {2} @ContainerId: {3}  @Number Of Icons: {4} @Number Of Print Nodes:{5}  @Number of Scan Nodes:{6}",
                                        printerDescription, TCPType, hardwareId, containerId, NoOfIcons, totalPrintNodeCount, ScanNodes);

                        //ping the device and add its data only if it responds
                        if (DevicePing.Ping(device.IPAddress))
                        {
                            // LEDM data is added only for devices that answer the ping. The survey
                            // event is posted either way.
                            HPDeviceEnumerator.AddDeviceData(device);
                        }
                        //post the device data to pepto
                        WebgenDataManager.PostDataToPepto().Wait();
                        // Set even when posting failed, since PostDataToPepto swallows its errors.
                        // The device's date is still advanced.
                        IsDeviceUpdated = true;
                        //clearing the array after posting the device
                        WebgenDataManager.ClearData();
                    }
                }
                // The registry is rewritten only when at least one device was processed.
                // ReSchedule runs either way.
                if (IsDeviceUpdated)
                {
                    UpdateRegistryDevice(PatchAppliedDevices);
                }
                // Uses the same list instance that UpdateRegistryDevice may already have changed:
                // dates moved forward and finished entries removed.
                ReSchedule(PatchAppliedDevices);
            }
            EndProcess();
        }

        public static string GetNameOnlyFromPrinterName(string printername)
        {
            printername = printername.Replace("Scan Only -", "");
            printername = printername.Replace("-DO NOT DELETE", "");
            printername = printername.Replace("DO NOT DELETE - Needed for", "");
            printername = printername.Replace("(NET)", "");
            printername = printername.Replace("(Network)", "");
            printername = Regex.Replace(printername, @"\(Copy [0-9]\)", string.Empty);

            return printername;
        }

        public static List<PrintQueue> GetPrintQueueCollection()
        {
            LocalPrintServer localPrintServer = new LocalPrintServer();
            return new List<PrintQueue>(localPrintServer.GetPrintQueues());
        }

        /// <summary>
        /// Matching is by substring of the stored DeviceName. Entries holding DateTime.MinValue are
        /// never due. A last update on day 1 becomes due from day 16.
        /// </summary>
        public static bool IsUpdateNeededForDevice(List<TelemetryData> PatchAppliedDevices, string FriendlyName)
        {
            //if the device is never updated no need of further checking
            if (!PatchAppliedDevices.Any(x => x.DeviceName.Contains(FriendlyName)))
            {
                return false;
            }

            foreach (TelemetryData data in PatchAppliedDevices.Where(x => x.DeviceName.Contains(FriendlyName)))
            {
                if (data.LastUpdatedTime != DateTime.MinValue)
                {
                    if (data.LastUpdatedTime.AddDays(15).Date <= DateTime.Now.Date)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the task is not found.
        /// </summary>
        public static void DeleteScheduler()
        {
            TaskService ts = new TaskService();
            if (ts.FindTask(Constants.PSDr_TELEMETRYWATCH_SCHEDULER, true) != null)
            {
                TaskFolder tf = ts.GetFolder(@"\");
                tf.DeleteTask(Constants.PSDr_TELEMETRYWATCH_SCHEDULER, true);
            }
        }

        /// <summary>
        /// Sets the first trigger's start to the earliest LastUpdatedTime in the list. Does nothing
        /// for an empty list or a missing task, and throws if the task has no trigger.
        /// </summary>
        public static void ReSchedule(List<TelemetryData> PatchAppliedDevices)
        {
            // if list has elements
            if (!PatchAppliedDevices.Any())
            {
                return;
            }

            //Get the lowest time of the telemetry applied devices
            DateTime nextSchedule = PatchAppliedDevices.Min(x => x.LastUpdatedTime);
            TaskService ts = new TaskService();
            Task task = ts.FindTask(Constants.PSDr_TELEMETRYWATCH_SCHEDULER, true);
            if (task == null)
            {
                return;
            }

            TaskDefinition td = task.Definition;
            td.Triggers.FirstOrDefault().StartBoundary = nextSchedule; //Schedule as per the lowest time
            TaskFolder tf = ts.GetFolder(@"\");

            tf.RegisterTaskDefinition(Constants.PSDr_TELEMETRYWATCH_SCHEDULER,
                                    td, TaskCreation.CreateOrUpdate, null, null, TaskLogonType.None, null);
        }

        public static void UpdateRegistryDevice(List<TelemetryData> PatchAppliedDevices)
        {
            //update the data of every due device to be stored in the registry
            foreach (TelemetryData data in PatchAppliedDevices)
            {
                if (data.LastUpdatedTime != DateTime.MinValue)
                {
                    // Same 15-day rule as IsUpdateNeededForDevice. It applies to every due entry,
                    // including ones for which no printer was processed in this run.
                    if (data.LastUpdatedTime.AddDays(15).Date <= DateTime.Now.Date)
                    {
                        data.LastUpdatedTime = DateTime.Now.Date;
                        data.NoOfUpdates += 1;
                    }
                }
            }
            //once done remove the devices with NoOfUpdates count three from the list
            PatchAppliedDevices.RemoveAll(x => x.NoOfUpdates >= 3);

            //Delete scheduler if no devices are present for ever
            if (!PatchAppliedDevices.Any())
            {
                DeleteScheduler();
                RegistryReader.DeleteRegName(Registry.LocalMachine,Constants.REGPATH_NAME,Constants.PSDr_TELEMETRY_PATCH_APPLIED_DEVICES);
            }
            else
            {
                RegistryReader.SetPatchAppliedDevices(PatchAppliedDevices); //make sure not to update scheduler time for the device that has been completed 3 times
            }
        }

        /// <summary>
        /// Waits one minute and then exits with code 0. No caller continues past this.
        /// </summary>
        public static void EndProcess()
        {
            Thread.Sleep(new TimeSpan(0, 1, 0));
            Environment.Exit(0);
        }

    }
}
