/*
 * Gathers one device's telemetry in static shared state and posts it. The expected order per
 * device is: assign TelemetryDataString, optionally add device XML, call PostDataToPepto, then
 * ClearData. The post submits a survey form whose only filled field is the telemetry string,
 * followed by the device XML dictionary when it has entries.
 */
using HPDiagnosticCoreLib;
using HP.PdsmqManaged.Extra.Eventing;
using HP.PdsmqManaged.Extra.Tracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PSDrTelemetryWatch
{
    public static class WebgenDataManager
    {
        /// <summary>
        /// The setter appends rather than replaces. Assigning "a" and then "b" reads back as "ab"
        /// until ClearData runs.
        /// </summary>
        public static string TelemetryDataString
        {
            get
            {
                return _telemetryDataString.ToString();
            }
            set
            {
                _telemetryDataString.Append(value);
            }
        }
        private static StringBuilder _telemetryDataString = new StringBuilder();
        public static Dictionary<string,string> strSurveyDict = new Dictionary<string, string>();
        public static Dictionary<string,string> _ledmDict = new Dictionary<string,string>();

        public static async Task PostDataToPepto()
        {
            try
            {
                // The tracking library's local settings folder is set to the executable's
                // directory before startup.
                HP.PdsmqManaged.Core.Utils.Settings.LocalSettingsSubfolder = AppDomain.CurrentDomain.BaseDirectory;

                await AutoTracker.Instance.StartupAsync("PSDrTelemetryWatch",
                    new SessionTracker.OnRamp(SessionTracker.OnRamp.HowType.Background,
                                            SessionTracker.OnRamp.WhyType.PartOfOtherProcess),
                                            null, null);

                // If the tracker fails to start, nothing is posted and no error is reported.
                if (AutoTracker.Instance.IsStarted)
                {
                    await AutoTracker.Instance.SetUserOptInAsync(true);

                    //create and fill the survey dict
                    FillSurveyDictionary();

                    var eventingEvent = EventingActors.EventingUser.Submitted(new GenericForm("x-cscr_psdr_form_survey/1.0", strSurveyDict), null);
                    await AutoTracker.Instance.PostEventAsync(eventingEvent);

                    // post prodConfig, consumableConfig, productUsage, prodLog
                    if (_ledmDict.Any())
                    {
                        // This dictionary is only non-empty when the device answered the ping and
                        // its data was added.
                        await AutoTracker.Instance.PostDataAsync(_ledmDict, "dev_detail_ledm");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses Add, so a second call without ClearData throws on the duplicate key. That exception
        /// is caught in PostDataToPepto, which then posts nothing.
        /// </summary>
        public static void FillSurveyDictionary()
        {
            strSurveyDict.Add(Constants.QUESTION1, string.Empty); //diagnose_status
            strSurveyDict.Add(Constants.QUESTION2, string.Empty); //issues_faced
            strSurveyDict.Add(Constants.QUESTION3, string.Empty); //ease_of_use
            strSurveyDict.Add(Constants.QUESTION4, string.Empty); //rating
            strSurveyDict.Add(Constants.QUESTION5, string.Empty); //other_diagnose_methods
            strSurveyDict.Add(Constants.QUESTION6, string.Empty); //source
            strSurveyDict.Add(Constants.QUESTION7, string.Empty); //comments
            strSurveyDict.Add(Constants.QUESTION8, TelemetryDataString); //webgen_prefilled_data
        }
        /// <summary>
        /// Resets all three shared containers. This must run between devices, or the string grows
        /// and the dictionary Add calls throw.
        /// </summary>
        public static void ClearData()
        {
            _telemetryDataString.Clear();
            strSurveyDict.Clear();
            _ledmDict.Clear();
        }
    }
}
