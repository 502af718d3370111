/*
 * Drives a Reporter through one simulated socket so tests can watch what it sends. The constructor
 * writes the three option flags into a PropertyObject, loads them through the static
 * GlobalPluginOptions.Instance, and then runs the Reporter's setup calls in order, asserting that
 * each reports no error. Start sends the metadata-only first report for a result, and Report sends
 * later step deltas. Step and Array build the PropertyObjects that callers pass to Report. Dispose
 * releases the Reporter before the data folder.
 */
using System;
using NationalInstruments.TestStand.Interop.API;
using Xunit;

namespace NationalInstruments.Skyline.TestMonitorClient.Tests
{
    /// <summary>
    /// Plays the test executive for one socket: loads the options, then starts a Reporter the way
    /// the plug-in does (Initialize, CreateMessageService, status names, InitializeForResult).
    /// </summary>
    sealed class Host : IDisposable
    {
        /// <summary>
        /// Shorthand so each SetVal call below reads as name, value only.
        /// </summary>
        private const PropertyOptions NoOptions = PropertyOptions.PropOption_NoOptions;
        /// <summary>
        /// Created before the Reporter and disposed after it, so the folder outlives the Reporter.
        /// </summary>
        public readonly DataFolder Folder;
        public readonly Reporter Reporter;

        public Host(bool reportData = true, bool uploadReportFile = false, bool setSystemStatusTags = false)
        {
            Folder = new DataFolder();
            var options = new PropertyObject();
            options.SetValBoolean("ReportData", NoOptions, reportData);
            options.SetValBoolean("UploadReportFile", NoOptions, uploadReportFile);
            options.SetValBoolean("SetSystemStatusTags", NoOptions, setSystemStatusTags);
            // Loaded before the Reporter is built, so the flags are already in place when it
            // starts; the tests show the options that hold at the start of a result are the ones
            // that count.
            GlobalPluginOptions.Instance.LoadPersistedOptionsFromTestStand(options);

            // The three out values are the error flag, code and message; only the flag is checked,
            // and the assert after each stage stops the constructor at the first stage that fails.
            Reporter = new Reporter(out var errorOccurred, out _, out _);
            Assert.False(errorOccurred);
            Reporter.Initialize(out errorOccurred, out _, out _);
            Assert.False(errorOccurred);
            Reporter.CreateMessageService(out errorOccurred, out _, out _);
            Assert.False(errorOccurred);
            // Nine localized status names; tests expect "En cours" for running, "Réussi" for
            // passed and "Échoué" for failed, which lets them tell a localized name from a raw
            // status string.
            Reporter.GetTestStandStatusLocalizationSettings("Fait", "Sauté", "Réussi", "Échoué", "Erreur", "En cours", "En boucle", "Terminé", "En attente");
            Reporter.InitializeForResult();
        }

        /// <summary>
        /// The first report: the result's metadata, with no steps.
        /// </summary>
        public void Start(string processModel = "Sequential", int socketIndex = 0, int socketCount = 1, string serialNumber = "SN-1")
        {
            // The fixed clock 13:14:15.016 on the date below is what ReportingTests expects,
            // converted from local time to UTC, in the nitmTestStandStartTime property.
            var time = new PropertyObject();
            time.SetValNumber("Hours", NoOptions, 13);
            time.SetValNumber("Minutes", NoOptions, 14);
            time.SetValNumber("Seconds", NoOptions, 15);
            time.SetValNumber("Milliseconds", NoOptions, 16);
            var date = new PropertyObject();
            date.SetValNumber("Year", NoOptions, 2026);
            date.SetValNumber("Month", NoOptions, 12);
            date.SetValNumber("MonthDay", NoOptions, 13);
            var uut = new PropertyObject();
            uut.SetValString("SerialNumber", NoOptions, serialNumber);
            uut.SetValString("BatchSerialNumber", NoOptions, "");
            uut.SetValNumber("TestSocketIndex", NoOptions, socketIndex);
            // Empty results and parent-ID objects make this a report with no steps; the tests
            // expect "Board Test.seq", the file-name part of this path, as the program name.
            Reporter.ProcessResultData(new PropertyObject(), time, date, uut, new PropertyObject(), "/sequences/Board Test.seq",
                "operator1", processModel, socketCount, out var errorOccurred, out _, out var errorMessage);
            // Passing errorMessage makes a failed assert show the Reporter's own error text.
            Assert.False(errorOccurred, errorMessage);
        }

        /// <summary>
        /// A later report: the steps that changed, each with its parent's ID (0: none).
        /// </summary>
        public void Report(params (PropertyObject step, int parentId)[] deltas)
        {
            // Two parallel arrays: element i of results is a step, and element i of parentIds is
            // that step's parent ID.
            var results = new PropertyObject();
            var parentIds = new PropertyObject();
            for (var i = 0; i < deltas.Length; i++)
            {
                results.SetPropertyObjectByOffset(i, NoOptions, deltas[i].step);
                // Each parent ID is wrapped in an unnamed PropertyObject holding the number.
                parentIds.SetPropertyObjectByOffset(i, NoOptions, new PropertyObject("", deltas[i].parentId));
            }
            // Only the results and parent IDs are given; every metadata argument is null and the
            // socket count is 0.
            Reporter.ProcessResultData(results, null, null, null, parentIds, null, null, null, 0, out var errorOccurred, out _, out _);
            Assert.False(errorOccurred);
        }

        /// <summary>
        /// Builds a named container whose elements are stored by offset; ReportingTests uses the
        /// name "NI.SYSTEMLINK.TESTMONITOR.FILE" to mark an array of file IDs.
        /// </summary>
        public static PropertyObject Array(string name, params PropertyObject[] elements)
        {
            var array = new PropertyObject(name);
            for (var i = 0; i < elements.Length; i++)
            {
                array.SetPropertyObjectByOffset(i, NoOptions, elements[i]);
            }
            return array;
        }

        public static PropertyObject Step(int id, string name, string status, double totalTime = 0.5)
        {
            var step = new PropertyObject();
            step.SetValNumber("TS.Id", NoOptions, id);
            step.SetValString("TS.StepName", NoOptions, name);
            step.SetValString("TS.StepType", NoOptions, "NumericLimitTest");
            // The start time is set to the step ID, so start times increase with ID.
            step.SetValNumber("TS.StartTime", NoOptions, id);
            step.SetValNumber("TS.TotalTime", NoOptions, totalTime);
            step.SetValString("Status", NoOptions, status);
            return step;
        }

        /// <summary>
        /// Disposes in the reverse order of creation: Reporter first, then the folder it was built
        /// inside.
        /// </summary>
        public void Dispose()
        {
            Reporter.Dispose();
            Folder.Dispose();
        }
    }
}
