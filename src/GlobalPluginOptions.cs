/*
 * Holds the three plugin feature flags in one lazily created singleton shared by the options
 * dialog launcher, its view model and the report uploader. LoadPersistedOptionsFromTestStand fills
 * the flags from a TestStand property object, and OptionsDialogLauncher later writes them back
 * into the sequence context.
 */
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    public class GlobalPluginOptions
    {
        private static volatile GlobalPluginOptions _instance;
        private static object _lock = new object();

        private GlobalPluginOptions(){}

        public static GlobalPluginOptions Instance
        {
            get
            {
                // Double-checked locking with a volatile field, so only the first access creates
                // the instance.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new GlobalPluginOptions();
                        }
                    }
                }
                return _instance;
            }
        }
        public bool DataReportingFeatureEnabled { get; set; }
        public bool ReportFileUploadingFeatureEnabled { get; set; }
        public bool SystemStatusTagsFeatureEnabled { get; set; }

        /// <summary>
        /// Overwrites whatever the flags held, including edits made through the view model, so it
        /// has to run before the dialog opens, as OptionsDialogLauncher does.
        /// </summary>
        public void LoadPersistedOptionsFromTestStand(PropertyObject persistedOptions)
        {
            DataReportingFeatureEnabled = persistedOptions.GetValBoolean("ReportData", PropertyOptions.PropOption_NoOptions);
            ReportFileUploadingFeatureEnabled = persistedOptions.GetValBoolean("UploadReportFile", PropertyOptions.PropOption_NoOptions);
            SystemStatusTagsFeatureEnabled = persistedOptions.GetValBoolean("SetSystemStatusTags", PropertyOptions.PropOption_NoOptions);
        }
    }
}
