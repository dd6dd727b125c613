// Stand-in for System.Printing, the Windows print spooler's API: one print queue per subkey of this
// machine's Printers registry key.
using System.Collections.Generic;
using Microsoft.Win32;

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
            using (RegistryKey printers = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Printers"))
            {
                foreach (string name in printers.GetSubKeyNames())
                {
                    using (RegistryKey printer = printers.OpenSubKey(name))
                    {
                        yield return new PrintQueue { Name = name, QueuePort = new PrintPort { Name = (string)printer.GetValue("Port") } };
                    }
                }
            }
        }
    }
}
