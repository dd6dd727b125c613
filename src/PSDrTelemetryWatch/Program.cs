/*
 * Entry point that hands all control to TelemetryWatch.Initiate and ignores the command-line
 * arguments.
 */
namespace PSDrTelemetryWatch
{
    class Program
    {
        static void Main(string[] args)
        {
            TelemetryWatch.Initiate();
        } 
    }
}
