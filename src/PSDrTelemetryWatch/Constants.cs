/*
 * Shared string constants: device XML paths requested from the printer, the registry key and value
 * name for the tracked-device list, the scheduled task name, and the field keys of the posted
 * survey form.
 */
namespace PSDrTelemetryWatch
{
    public class Constants
    {
        public const string ProdConfigXmlPath = "/DevMgmt/ProductConfigDyn.xml";
        public const string ConsumableConfigXmlPath = "/DevMgmt/ConsumableConfigDyn.xml";
        public const string ProdUsageXmlPath = "/DevMgmt/ProductUsageDyn.xml";
        public const string ProdLogXmlPath = "/DevMgmt/ProductLogsDyn.xml";
        public static string UNKNOWN_STRING = "Unknown";
        public static string REGPATH_NAME = @"SOFTWARE\HP\HPPSDR";
        public static string PSDr_TELEMETRY_PATCH_APPLIED_DEVICES = "PrinterOfflineFixAppliedDevices";
        public static string PSDr_TELEMETRYWATCH_SCHEDULER = "HPPSDrTelemetryWatch";

        //Survey Questions
        public static string QUESTION1 = "diagnose_status";
        public static string QUESTION2 = "issues_faced";
        public static string QUESTION3 = "ease_of_use";
        public static string QUESTION4 = "rating";
        public static string QUESTION5 = "other_diagnose_methods";
        public static string QUESTION6 = "source";
        public static string QUESTION7 = "comments";
        /// <summary>
        /// WebgenDataManager fills this key with the accumulated telemetry string. The other seven
        /// question keys are always posted empty.
        /// </summary>
        public static string QUESTION8 = "webgen_prefilled_data";

        public static string Webgen_Telemetry_Data = "PSDr_Telemetry_Watch_data";
    }
}
