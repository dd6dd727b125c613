// Stand-in for System.Printing, the Windows print spooler's API: one print queue per printer that the
// HPDiagnosticCoreLib stand-in finds in this machine's Printers registry key.
using System.Collections.Generic;
using HPDiagnosticCoreLib;

namespace System.Printing
{
    public class PrintPort
    {
        public string Name { get; set; }
    }

    public class PrintQueue
    {
        public string Name { get; set; }
        public PrintPort QueuePort { get; set; }
    }

    public class LocalPrintServer
    {
        public IEnumerable<PrintQueue> GetPrintQueues()
        {
            DeviceCollection printers = new HPDeviceEnumeratorClass().StartEnumeration();
            for (int i = 1; i <= printers.Count; i++)
            {
                yield return new PrintQueue { Name = printers[i].FriendlyName, QueuePort = new PrintPort { Name = printers[i].Port } };
            }
        }
    }
}
