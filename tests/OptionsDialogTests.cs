/*
 * Covers how OptionsDialogLauncher handles persisted option flags and checks that the dialog's
 * markup matches its view model. A persisted object that lacks a flag must return the host's
 * unknown-property error, naming that flag. With modal dialogs skipped, the persisted flags must
 * reach GlobalPluginOptions and also be written back under the sequence context's plug-in options
 * path. The last test reads the XAML from the source tree and requires its checkbox bindings to
 * match the view model's public properties one for one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NationalInstruments.TestStand.Interop.API;
using Xunit;

namespace NationalInstruments.Skyline.TestMonitorClient.Tests
{
    public class OptionsDialogTests
    {
        private const PropertyOptions NoOptions = PropertyOptions.PropOption_NoOptions;
        /// <summary>
        /// Ends with a dot so that a flag name can be appended directly.
        /// </summary>
        private const string OptionsPath = "Parameters.ModelPlugin.PluginSpecific.Options.";

        [Fact]
        public void PersistedOptionsLackingAFlagGiveTheHostsError()
        {
            var persisted = new PropertyObject();
            persisted.SetValBoolean("ReportData", NoOptions, true);
            // SetSystemStatusTags is left out, so the launcher's read of it fails.
            persisted.SetValBoolean("UploadReportFile", NoOptions, true);

            OptionsDialogLauncher.Instance.LaunchOptionsDialog(new SequenceContext(new Engine { SkipModalDialogs = true }), persisted,
                out var errorOccurred, out var errorCode, out var errorMessage);

            Assert.True(errorOccurred);
            // The error code and message are those of the failed property read, passed through
            // unchanged.
            Assert.Equal(PropertyObject.UnknownPropertyError, errorCode);
            Assert.Contains("SetSystemStatusTags", errorMessage);
        }

        [Fact]
        public void WithNoDialogShownThePersistedFlagsAreLoadedAndWrittenBack()
        {
            // Both flags are first set to false, so reading true afterwards proves they were
            // loaded from the persisted object and not carried over from an earlier test.
            GlobalPluginOptions.Instance.DataReportingFeatureEnabled = false;
            GlobalPluginOptions.Instance.SystemStatusTagsFeatureEnabled = false;
            var persisted = new PropertyObject();
            persisted.SetValBoolean("ReportData", NoOptions, true);
            persisted.SetValBoolean("UploadReportFile", NoOptions, false);
            persisted.SetValBoolean("SetSystemStatusTags", NoOptions, true);
            // SkipModalDialogs means no window opens, so only the load and write-back paths run.
            var context = new SequenceContext(new Engine { SkipModalDialogs = true });

            OptionsDialogLauncher.Instance.LaunchOptionsDialog(context, persisted, out var errorOccurred, out _, out _);

            Assert.False(errorOccurred);
            Assert.True(GlobalPluginOptions.Instance.DataReportingFeatureEnabled);
            Assert.False(GlobalPluginOptions.Instance.ReportFileUploadingFeatureEnabled);
            Assert.True(GlobalPluginOptions.Instance.SystemStatusTagsFeatureEnabled);
            var sequence = context.AsPropertyObject();
            Assert.True(sequence.GetValBoolean(OptionsPath + "ReportData"));
            Assert.False(sequence.GetValBoolean(OptionsPath + "UploadReportFile"));
            Assert.True(sequence.GetValBoolean(OptionsPath + "SetSystemStatusTags"));
        }

        [Fact]
        public void TheDialogBindsEachOptionOfItsViewModel()
        {
            // Walks four directories up from the build output to reach src; this depends on the
            // output directory staying at that depth.
            var xaml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "OptionsDialog.xaml"));

            // Captures only the exact form IsChecked="{Binding Name}"; a binding written any other
            // way is not counted.
            var bound = Regex.Matches(xaml, @"IsChecked=""\{Binding (\w+)\}""").Cast<Match>().Select(m => m.Groups[1].Value);

            // Both name lists are sorted and compared in full, so a property with no checkbox, a
            // binding with no property, or a duplicate binding each fails the assert.
            Assert.Equal(typeof(OptionsDialogViewModel).GetProperties().Select(p => p.Name).OrderBy(n => n), bound.OrderBy(n => n));
        }
    }
}
