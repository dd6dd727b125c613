using System;
using Ini;

namespace IniExample
{
    class Program
    {
        // IniExample <model> <section> <key> <value>: writes the value into the model's NetworkDevices INI file, then reads it back.
        static void Main(string[] args)
        {
            string path = string.Format("C:\\ProgramData\\HP\\{0}\\NetworkDevices\\{0}.ini", args[0]);
            new IniFile(path).IniWriteValue(args[1], args[2], args[3]);
            // Reading takes just the model name, args[0], not the path that was written to.
            Console.WriteLine(new IniFile(args[0]).IniReadValue(args[1], args[2]));
        }
    }
}
