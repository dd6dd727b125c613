// Stand-in for HP.PdsmqManaged, HP's telemetry client, and its server: once the user has opted in, each posted
// event and data set is appended as one JSON line to telemetry.jsonl in Settings.LocalSettingsSubfolder,
// in the background as a network post would be.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using HP.PdsmqManaged.Extra.Eventing;
using Newtonsoft.Json;

namespace HP.PdsmqManaged.Core.Utils
{
    public static class Settings
    {
        public static string LocalSettingsSubfolder { get; set; }
    }
}

namespace HP.PdsmqManaged.Extra.Eventing
{
    public class GenericForm
    {
        public GenericForm(string schema, Dictionary<string, string> fields)
        {
            Schema = schema;
            Fields = fields;
        }

        public string Schema { get; }
        public Dictionary<string, string> Fields { get; }
    }

    public static class EventingActors
    {
        public static class EventingUser
        {
            public static GenericForm Submitted(GenericForm form, object context)
            {
                return form;
            }
        }
    }
}

namespace HP.PdsmqManaged.Extra.Tracking
{
    public class SessionTracker
    {
        public class OnRamp
        {
            public enum HowType
            {
                Background
            }

            public enum WhyType
            {
                PartOfOtherProcess
            }

            public OnRamp(HowType how, WhyType why)
            {
            }
        }
    }

    public class AutoTracker
    {
        public static AutoTracker Instance { get; } = new AutoTracker();
        public bool IsStarted { get; private set; }
        private bool _optedIn;

        public Task StartupAsync(string appName, SessionTracker.OnRamp onRamp, object options, object callback)
        {
            IsStarted = true;
            return Task.CompletedTask;
        }

        public Task SetUserOptInAsync(bool optIn)
        {
            _optedIn = optIn;
            return Task.CompletedTask;
        }

        public Task PostEventAsync(GenericForm eventingEvent)
        {
            return Write(new { schema = eventingEvent.Schema, fields = eventingEvent.Fields });
        }

        public Task PostDataAsync(Dictionary<string, string> data, string name)
        {
            return Write(new { name, data });
        }

        private Task Write(object entry)
        {
            return Task.Run(() =>
            {
                if (_optedIn)
                {
                    File.AppendAllText(Path.Combine(Core.Utils.Settings.LocalSettingsSubfolder, "telemetry.jsonl"), JsonConvert.SerializeObject(entry) + "\n");
                }
            });
        }
    }
}
