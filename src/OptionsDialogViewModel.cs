/*
 * Binding source for the options dialog that stores no state of its own. Each property reads and
 * writes the matching flag on GlobalPluginOptions, so changes made in the dialog are already in
 * the singleton when OptionsDialogLauncher copies them into TestStand. PropertyChanged is raised
 * only when a setter actually changes a value.
 */
using System.ComponentModel;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    internal class OptionsDialogViewModel : INotifyPropertyChanged
    {
        public bool DataReportingEnabled
        {
            get => GlobalPluginOptions.Instance.DataReportingFeatureEnabled;
            set
            {
                // Assigning the current value raises no event.
                if (GlobalPluginOptions.Instance.DataReportingFeatureEnabled != value)
                {
                    GlobalPluginOptions.Instance.DataReportingFeatureEnabled = value;
                    InvokePropertyChanged(nameof(DataReportingEnabled));
                }
            }
        }

        public bool ReportFileUploadingEnabled
        {
            get => GlobalPluginOptions.Instance.ReportFileUploadingFeatureEnabled;
            set
            {
                if (GlobalPluginOptions.Instance.ReportFileUploadingFeatureEnabled != value)
                {
                    GlobalPluginOptions.Instance.ReportFileUploadingFeatureEnabled = value;
                    InvokePropertyChanged(nameof(ReportFileUploadingEnabled));
                }
            }
        }

        public bool SystemStatusTagsEnabled
        {
            get => GlobalPluginOptions.Instance.SystemStatusTagsFeatureEnabled;
            set
            {
                if (GlobalPluginOptions.Instance.SystemStatusTagsFeatureEnabled != value)
                {
                    GlobalPluginOptions.Instance.SystemStatusTagsFeatureEnabled = value;
                    InvokePropertyChanged(nameof(SystemStatusTagsEnabled));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Events carry the view-model property names, and changes made directly on
        /// GlobalPluginOptions elsewhere raise no event here.
        /// </summary>
        private void InvokePropertyChanged(string propertyName)
        {
            var e = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, e);
        }
    }
}
