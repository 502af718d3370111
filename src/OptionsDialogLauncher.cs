/*
 * Shows the plugin options dialog from within TestStand and writes the chosen settings back to the
 * sequence context. LaunchOptionsDialog loads the persisted flags into GlobalPluginOptions and
 * brackets the dialog with the engine's modal-dialog notifications. It shows the WPF dialog on its
 * own thread, blocks until it closes, then copies the flags into the model plugin options. COM
 * errors are returned through the out parameters instead of being thrown.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    public sealed class OptionsDialogLauncher
    {
        private static volatile OptionsDialogLauncher _instance;
        private static object _lock = new object();

        private OptionsDialogLauncher(){}

        public static OptionsDialogLauncher Instance
        {
            get
            {
                // Double-checked locking, where the volatile field and the inner check keep it to
                // a single instance.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new OptionsDialogLauncher();
                        }
                    }
                }
                return _instance;
            }
        }
        public void LaunchOptionsDialog(SequenceContext sequenceContext, PropertyObject persistedOptions, out bool errorOccurred, out int errorCode, out string errorMessage)
        {
            errorOccurred = false;
            errorCode = 0;
            errorMessage = string.Empty;

            var engine = sequenceContext.Engine;

            try
            {
                // Loading first means the dialog's view model, which reads and writes
                // GlobalPluginOptions directly, starts from the persisted values.
                GlobalPluginOptions.Instance.LoadPersistedOptionsFromTestStand(persistedOptions);
                bool postMessageLoop;
                var returnCode = engine.NotifyStartOfModalDialogEx(sequenceContext, out postMessageLoop);
                // The dialog is shown only when postMessageLoop comes back false. Otherwise
                // nothing is shown and the persisted flags are written back unchanged.
                if (!postMessageLoop)
                {
                    ShowDialog();
                }

                // Ending the modal notification with the code from the start call comes before the
                // write-back. A COMException from any step is reported through the out parameters
                // and skips the remaining steps.
                engine.NotifyEndOfModalDialog(returnCode);
                LoadOptionsIntoTestStand(sequenceContext);
            }
            catch (COMException e)
            {
                errorOccurred = true;
                errorMessage = e.Message;
                errorCode = e.ErrorCode;
            }
        }

        private void ShowDialog()
        {
            // The WPF window runs on an STA thread with its own dispatcher loop. Dispatcher.Run
            // pumps messages until the Closed handler shuts the dispatcher down, which ends the
            // thread.
            var dialogThread = new Thread(() =>
            {
                var dialog = new OptionsDialog();
                dialog.Show();

                dialog.Closed += (s, e) => dialog.Dispatcher.InvokeShutdown();

                Dispatcher.Run();
            });
            dialogThread.SetApartmentState(ApartmentState.STA);
            dialogThread.IsBackground = true;
            dialogThread.Start();
            // Join blocks the calling TestStand thread until the dialog closes. IsBackground keeps
            // a still-open dialog from holding the process alive at exit.
            dialogThread.Join();
        }

        private void LoadOptionsIntoTestStand(SequenceContext sequenceContext)
        {
            var prop = sequenceContext.AsPropertyObject();
            prop.SetValBoolean("Parameters.ModelPlugin.PluginSpecific.Options.ReportData", PropertyOptions.PropOption_NoOptions, GlobalPluginOptions.Instance.DataReportingFeatureEnabled);
            prop.SetValBoolean("Parameters.ModelPlugin.PluginSpecific.Options.UploadReportFile", PropertyOptions.PropOption_NoOptions, GlobalPluginOptions.Instance.ReportFileUploadingFeatureEnabled);
            prop.SetValBoolean("Parameters.ModelPlugin.PluginSpecific.Options.SetSystemStatusTags", PropertyOptions.PropOption_NoOptions, GlobalPluginOptions.Instance.SystemStatusTagsFeatureEnabled);
        }
    }
}
