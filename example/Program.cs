// The example: plays the test executive's part for one test socket. It loads the plug-in's
// options, then calls Reporter in the order the plug-in does with a UUT and the step results read
// from a text file (uploading the files they attach) and an optional report file, and prints the
// result ID, each attached file's ID and any error.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.Skyline.TestMonitorClient.Example
{
    static class Program
    {
        private const PropertyOptions NoOptions = PropertyOptions.PropOption_NoOptions;
        private const string Usage = "usage: mono Example.exe STEPS_FILE [REPORT_FILE] [ReportData=false] [UploadReportFile=false] [SetSystemStatusTags=false]";

        static int Main(string[] args)
        {
            // Arguments containing '=' are option switches and all others are file paths: the
            // first path is the steps file, the second the optional report, and any further paths
            // are ignored. For example, "steps.txt ReportData=false" gives files = ["steps.txt"].
            var files = args.Where(arg => !arg.Contains("=")).ToArray();
            // With no steps file it prints the usage to standard error and exits with 2, which
            // keeps it apart from the 1 used when a reporter call fails.
            if (files.Length < 1)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            var options = new PropertyObject();
            foreach (var option in new[] { "ReportData", "UploadReportFile", "SetSystemStatusTags" })
            {
                // Each option is true unless the exact argument "Name=false" is present, since
                // Contains compares whole, case-sensitive strings; "ReportData=0" or
                // "reportdata=false" leaves the option on.
                options.SetValBoolean(option, NoOptions, !args.Contains(option + "=false"));
            }
            GlobalPluginOptions.Instance.LoadPersistedOptionsFromTestStand(options);

            // The constructor reports failure through its out parameters. If it fails, Main
            // returns before the try block, so Dispose and Shutdown do not run for that reporter.
            var reporter = new Reporter(out var errorOccurred, out var errorCode, out var errorMessage);
            if (Failed("Reporter", errorOccurred, errorCode, errorMessage))
            {
                return 1;
            }
            // Once the reporter exists, every return below, including the early failure returns,
            // goes through the finally block.
            try
            {
                reporter.Initialize(out errorOccurred, out errorCode, out errorMessage);
                if (Failed("Initialize", errorOccurred, errorCode, errorMessage))
                {
                    return 1;
                }
                reporter.CreateMessageService(out errorOccurred, out errorCode, out errorMessage);
                if (Failed("CreateMessageService", errorOccurred, errorCode, errorMessage))
                {
                    return 1;
                }
                // The nine status names are passed as plain English words, and the output of
                // neither this call nor InitializeForResult is checked.
                reporter.GetTestStandStatusLocalizationSettings("Done", "Skipped", "Passed", "Failed", "Error", "Running", "Looping", "Terminated", "Waiting");
                reporter.InitializeForResult();

                // A single DateTime.Now snapshot feeds both the time and the date objects, so the
                // two cannot disagree if the clock rolls over between reads.
                var now = DateTime.Now;
                var time = new PropertyObject();
                time.SetValNumber("Hours", NoOptions, now.Hour);
                time.SetValNumber("Minutes", NoOptions, now.Minute);
                time.SetValNumber("Seconds", NoOptions, now.Second);
                time.SetValNumber("Milliseconds", NoOptions, now.Millisecond);
                var date = new PropertyObject();
                date.SetValNumber("Year", NoOptions, now.Year);
                date.SetValNumber("Month", NoOptions, now.Month);
                date.SetValNumber("MonthDay", NoOptions, now.Day);
                // The UUT uses socket index 0, which matches the Socket0 key that TrackReport
                // fills in for the report path.
                var uut = new PropertyObject();
                uut.SetValString("SerialNumber", NoOptions, "EXAMPLE-0001");
                uut.SetValString("BatchSerialNumber", NoOptions, "");
                uut.SetValNumber("TestSocketIndex", NoOptions, 0);
                // This first ProcessResultData call carries the run's metadata with empty step
                // results and parent IDs. The second call below passes null for every metadata
                // argument and only the steps. Both calls pass 1 as the last numeric argument.
                reporter.ProcessResultData(new PropertyObject(), time, date, uut, new PropertyObject(), "Example.seq",
                    Environment.UserName, "Sequential", 1, out errorOccurred, out errorCode, out errorMessage);
                if (Failed("ProcessResultData (metadata)", errorOccurred, errorCode, errorMessage))
                {
                    return 1;
                }
                Console.WriteLine($"Result ID: {reporter.GetCurrentResultId()}");

                var steps = new PropertyObject();
                var parentIds = new PropertyObject();
                // ReadSteps fills steps and parentIds at matching offsets. A malformed line throws
                // (FormatException from int.Parse, or IndexOutOfRangeException when there are
                // fewer than four fields), and the exception leaves Main after the finally block
                // has run.
                ReadSteps(files[0], steps, parentIds);
                reporter.ProcessResultData(steps, null, null, null, parentIds, null, null, null, 1, out errorOccurred, out errorCode, out errorMessage);
                if (Failed("ProcessResultData (steps)", errorOccurred, errorCode, errorMessage))
                {
                    return 1;
                }

                // Only a second path argument leads to TrackReport; otherwise no report path is
                // handed over.
                if (files.Length > 1)
                {
                    TrackReport(reporter, files[1]);
                }
                // ProcessResultsFile is called whether or not a report was tracked, and its
                // outcome does not affect the exit code of 0.
                reporter.ProcessResultsFile();
                return 0;
            }
            finally
            {
                // Dispose runs before Shutdown on every path that got past the constructor.
                reporter.Dispose();
                reporter.Shutdown();
            }
        }

        /// <summary>
        /// Failures are written to standard output, unlike the usage text. The flag is returned so
        /// that each caller can return 1 in one step.
        /// </summary>
        private static bool Failed(string call, bool errorOccurred, int errorCode, string errorMessage)
        {
            if (errorOccurred)
            {
                Console.WriteLine($"{call} failed: error {errorCode}: {errorMessage}");
            }
            return errorOccurred;
        }

        /// <summary>
        /// Hands the report's path to the plug-in as the report generator's path for socket 0.
        /// </summary>
        private static void TrackReport(Reporter reporter, string reportPath)
        {
            var reportGenerator = new PropertyObject();
            reportGenerator.SetValString("Base.SequenceFileName", NoOptions, "NI_ReportGenerator.seq");
            // Path.GetFullPath resolves a relative report argument against the current working
            // directory, not against the steps file.
            reportGenerator.SetValString("PluginSpecific.RuntimeVariables.PerSocket.Socket0.Path", NoOptions, Path.GetFullPath(reportPath));
            var plugins = new PropertyObject();
            // The plug-in list holds only this one entry, at offset 0.
            plugins.SetPropertyObjectByOffset(0, NoOptions, reportGenerator);
            var runtimeVariables = new PropertyObject();
            // CurrentRunId is the reporter's current result ID, which ties the report to the
            // result that the metadata call produced.
            runtimeVariables.SetValString("CurrentRunId", NoOptions, reporter.GetCurrentResultId());
            reporter.TrackReportPath(plugins, runtimeVariables, 0);
        }

        /// <summary>
        /// Reads one step result a line: id | parent id | name | status | values | file to attach,
        /// where values are "value,low,high,units" separated by ';' and the file's path is relative
        /// to the steps file.
        /// </summary>
        private static void ReadSteps(string path, PropertyObject steps, PropertyObject parentIds)
        {
            // Whitespace-only lines and lines whose very first character is '#' are dropped before
            // indexing, so i counts data lines only. A line such as "  # note" is not skipped,
            // because StartsWith is checked on the untrimmed line.
            var lines = File.ReadAllLines(path).Where(line => line.Trim().Length > 0 && !line.StartsWith("#")).ToArray();
            for (var i = 0; i < lines.Length; i++)
            {
                // Each field is trimmed. At least four fields are required, and fields after the
                // sixth are ignored.
                var fields = lines[i].Split('|').Select(field => field.Trim()).ToArray();
                var step = new PropertyObject();
                step.SetValNumber("TS.Id", NoOptions, int.Parse(fields[0], CultureInfo.InvariantCulture));
                step.SetValString("TS.StepName", NoOptions, fields[2]);
                // Start times are made up so that steps run back to back: each step lasts 0.1, and
                // the third data line (i = 2) starts at 0.2.
                step.SetValNumber("TS.StartTime", NoOptions, i * 0.1);
                step.SetValNumber("TS.TotalTime", NoOptions, 0.1);
                step.SetValString("Status", NoOptions, fields[3]);
                // The Length check stops an empty values field from splitting into one empty
                // value, so an empty or absent field gives zero values.
                var values = fields.Length > 4 && fields[4].Length > 0 ? fields[4].Split(';') : new string[0];
                // The step type follows the value count: none gives "Action", "1.5,1,2,V" gives
                // "NumericLimitTest", and "1,0,2,V;3,2,4,A" gives "MultipleNumericLimitTest".
                step.SetValString("TS.StepType", NoOptions, values.Length == 0 ? "Action" : values.Length == 1 ? "NumericLimitTest" : "MultipleNumericLimitTest");
                if (values.Length == 1)
                {
                    SetValue(step, values[0].Split(','), "Numeric", "String");
                }
                // This loop runs only when there are two or more values. Each measurement copies
                // the step's status and stores its value under "Data", whether that value is a
                // number or a string.
                for (var j = 0; values.Length > 1 && j < values.Length; j++)
                {
                    var measurement = new PropertyObject("Measurement " + j);
                    measurement.SetValString("Status", NoOptions, fields[3]);
                    SetValue(measurement, values[j].Split(','), "Data", "Data");
                    // Measurements are named "Measurement 0", "Measurement 1" and so on, and each
                    // is nested under "Measurement." plus its name.
                    step.SetPropertyObject("Measurement." + measurement.Name, NoOptions, measurement);
                }
                if (fields.Length > 5 && fields[5].Length > 0)
                {
                    // The attachment is uploaded while the file is still being read, before any
                    // step is sent. A relative name resolves beside the steps file, and an
                    // absolute path in field 5 is used as it stands, because Path.Combine returns
                    // a rooted second argument unchanged.
                    var fileId = CustomFileUploadSingleton.Instance.Upload(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), fields[5]));
                    Console.WriteLine($"File ID ({fields[5]}): {fileId}");
                    var additionalResults = new PropertyObject();
                    // AdditionalResults holds one entry, named "NI.SYSTEMLINK.TESTMONITOR.FILE",
                    // whose value is the ID returned by the upload.
                    additionalResults.SetPropertyObjectByOffset(0, NoOptions, new PropertyObject("NI.SYSTEMLINK.TESTMONITOR.FILE", fileId));
                    step.SetPropertyObject("AdditionalResults", NoOptions, additionalResults);
                }
                steps.SetPropertyObjectByOffset(i, NoOptions, step);
                // The parent ID is stored as an unnamed number at the same offset as its step, and
                // a non-integer parent ID throws.
                parentIds.SetPropertyObjectByOffset(i, NoOptions, new PropertyObject("", int.Parse(fields[1], CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Sets a value with its limits and units: a number with numeric limits, else a string
        /// with a string limit.
        /// </summary>
        private static void SetValue(PropertyObject target, string[] parts, string numberName, string stringName)
        {
            // A missing part reads as an empty string, so "3.2" alone still yields empty limit
            // parts and empty units.
            string Part(int index) => index < parts.Length ? parts[index].Trim() : "";
            // For a numeric value, "GELE" is always set and each limit is set only if it parses.
            // For example, "5,,10,V" sets High to 10 and sets no Low.
            if (double.TryParse(Part(0), NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                target.SetValNumber(numberName, NoOptions, number);
                target.SetValString("Comp", NoOptions, "GELE");
                if (double.TryParse(Part(1), NumberStyles.Float, CultureInfo.InvariantCulture, out var low))
                {
                    target.SetValNumber("Limits.Low", NoOptions, low);
                }
                if (double.TryParse(Part(2), NumberStyles.Float, CultureInfo.InvariantCulture, out var high))
                {
                    target.SetValNumber("Limits.High", NoOptions, high);
                }
            }
            else
            {
                // For a non-numeric value, the text goes under stringName and part 1 becomes
                // Limits.String, which may be empty.
                target.SetValString(stringName, NoOptions, Part(0));
                target.SetValString("Limits.String", NoOptions, Part(1));
            }
            // Units are set in both branches and are empty when the fourth part is missing.
            target.SetValString("Units", NoOptions, Part(3));
        }
    }
}
