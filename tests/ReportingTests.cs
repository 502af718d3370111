/*
 * Runs the Reporter through Host and then inspects Broker.TestMonitor, where the results and steps
 * sent to the service end up. The tests cover the metadata of the first report, the order in which
 * steps are created and updated, how step data becomes parameters, how the top-level step updates
 * the result, and the ReportData switch. The last test calls TestMonitorAmqpApi directly to check
 * that a step whose parent does not exist is logged and not stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.AmqpApi;
using NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages;
using NationalInstruments.TestStand.Interop.API;
using Xunit;

namespace NationalInstruments.Skyline.TestMonitorClient.Tests
{
    public class ReportingTests
    {
        private const PropertyOptions NoOptions = PropertyOptions.PropOption_NoOptions;

        /// <summary>
        /// Builds one named element of a multi-measurement step, always marked Passed, in volts,
        /// with a GELE comparison.
        /// </summary>
        private static PropertyObject Measurement(string name, double data, double low, double high)
        {
            var measurement = new PropertyObject(name);
            measurement.SetValString("Status", NoOptions, "Passed");
            measurement.SetValNumber("Data", NoOptions, data);
            measurement.SetValString("Units", NoOptions, "V");
            measurement.SetValNumber("Limits.Low", NoOptions, low);
            measurement.SetValNumber("Limits.High", NoOptions, high);
            measurement.SetValString("Comp", NoOptions, "GELE");
            return measurement;
        }

        [Fact]
        public void FirstReportCreatesTheResultWithItsMetadataAndBatch()
        {
            using (var host = new Host())
            {
                // Set before Start so that the first report carries it as nitmBatchId.
                host.Reporter.SetCurrentBatchId("batch-7");
                host.Start("Batch", socketIndex: 1, socketCount: 2);

                // Single also asserts that exactly one result was created.
                var result = Broker.TestMonitor.Results.Values.Single();
                Assert.Equal(result.Id, host.Reporter.GetCurrentResultId());
                Assert.Equal("Board Test.seq", result.ProgramName);
                Assert.Equal("operator1", result.Operator);
                Assert.Equal("SN-1", result.SerialNumber);
                Assert.Equal(DataFolder.MinionId, result.SystemId);
                Assert.Equal(StatusType.RUNNING, result.Status.StatusType);
                Assert.Equal("En cours", result.Status.StatusName);
                // The start time is Host.Start's fixed local clock converted to UTC in round-trip
                // "o" format; the socket index and count arrive as strings.
                Assert.Equal(new Dictionary<string, string>
                {
                    { "nitmSource", "niteststand" },
                    { "nitmTestStandStartTime", new DateTime(2026, 12, 13, 13, 14, 15, 16).ToUniversalTime().ToString("o") },
                    { "nitmTestSocketIndex", "1" },
                    { "nitmProcessModel", "Batch" },
                    { "nitmBatchId", "batch-7" },
                    { "nitmTestSocketCount", "2" }
                }, result.Properties);
            }
        }

        [Fact]
        public void LaterReportsCreateParentsFirstUpdateRepeatsAndSkipThreadMarkers()
        {
            using (var host = new Host())
            {
                host.Start();
                var measured = Host.Step(2, "Voltages", "Passed");
                var label = Host.Step(3, "Label", "Label Printed");
                var threadComplete = Host.Step(9, "Thread", "Done");
                threadComplete.SetValBoolean("TS.ThreadComplete", NoOptions, true);
                var main = Host.Step(1, "Main", "Running");

                // Children 2 and 3 are listed before their parent 1, and step 9 is marked as a
                // thread marker; the expected IDs 1, 2, 3 show that parents are created first and
                // the marker is dropped.
                host.Report((measured, 1), (label, 1), (threadComplete, 0), (main, 0));
                // Step 2 arrives again as Failed; three steps still remain, so a repeat updates
                // the existing step instead of adding a new one.
                host.Report((Host.Step(2, "Voltages", "Failed"), 1));

                var steps = Broker.TestMonitor.Steps;
                Assert.Equal(new[] { "1", "2", "3" }, steps.Select(s => s.StepId));
                // Parent ID 0 means a top-level step, which is stored with a null ParentId.
                Assert.Null(steps[0].ParentId);
                Assert.Equal("1", steps[1].ParentId);
                Assert.Equal(StatusType.FAILED, steps[1].Status.StatusType);
                Assert.Equal("Échoué", steps[1].Status.StatusName);
                // "Label Printed" is not one of the standard statuses, so it becomes CUSTOM and
                // keeps its raw text, whereas Failed maps to the localized "Échoué".
                Assert.Equal(StatusType.CUSTOM, steps[2].Status.StatusType);
                Assert.Equal("Label Printed", steps[2].Status.StatusName);

            }
        }

        [Fact]
        public void StepDataHoldsAdditionalResultsAndOneParameterPerMeasurement()
        {
            using (var host = new Host())
            {
                host.Start();
                var measured = Host.Step(1, "Voltages", "Passed");
                // Two additional results become a single parameter dictionary, parameters[0],
                // keyed by their names, with 25 written as "25".
                measured.SetPropertyObject("AdditionalResults", NoOptions, Host.Array("", new PropertyObject("Temperature", 25), new PropertyObject("Fixture", "F1")));
                // Each measurement adds its own parameter, giving 1 + 2 = 3 parameters;
                // parameters[2] is V2.
                measured.SetPropertyObject("Measurement", NoOptions, Host.Array("", Measurement("V1", 5, 4, 6), Measurement("V2", 12, 11, 13)));
                var numeric = Host.Step(2, "Current", "Failed");
                // A numeric step without a Measurement array yields one parameter, named after the
                // step, from its top-level Numeric, Limits, Units and Comp values.
                numeric.SetValNumber("Numeric", NoOptions, 3);
                numeric.SetValNumber("Limits.Low", NoOptions, 1);
                numeric.SetValNumber("Limits.High", NoOptions, 2);
                numeric.SetValString("Units", NoOptions, "A");
                numeric.SetValString("Comp", NoOptions, "GELE");
                var label = Host.Step(3, "Label", "Passed");
                // For a string step, the string limit is reported as lowLimit.
                label.SetValString("String", NoOptions, "abc");
                label.SetValString("Limits.String", NoOptions, "abc");

                host.Report((measured, 0), (numeric, 0), (label, 0));

                var parameters = Broker.TestMonitor.Steps[0].Data.Parameters;
                Assert.Equal(3, parameters.Count);
                Assert.Equal(new Dictionary<string, string> { { "Temperature", "25" }, { "Fixture", "F1" } }, parameters[0]);
                Assert.Equal(new Dictionary<string, string>
                {
                    { "name", "V2" }, { "status", "Passed" }, { "measurement", "12" }, { "units", "V" },
                    { "nominalValue", null }, { "lowLimit", "11" }, { "highLimit", "13" }, { "comparisonType", "GELE" }
                }, parameters[2]);
                Assert.Equal(new Dictionary<string, string>
                {
                    { "name", "Current" }, { "status", "Failed" }, { "measurement", "3" }, { "units", "A" },
                    { "nominalValue", null }, { "lowLimit", "1" }, { "highLimit", "2" }, { "comparisonType", "GELE" }
                }, Broker.TestMonitor.Steps[1].Data.Parameters.Single());
                var labelParameter = Broker.TestMonitor.Steps[2].Data.Parameters.Single();
                Assert.Equal("abc", labelParameter["measurement"]);
                Assert.Equal("abc", labelParameter["lowLimit"]);
            }
        }

        [Fact]
        public void TopLevelStepSetsTheResultsStatusTotalTimeAndFileIds()
        {
            using (var host = new Host())
            {
                host.Start();
                var attach = Host.Step(2, "Attach", "Done");
                // A single additional result under the file-ID name gives a child step's file ID,
                // file-a.
                attach.SetPropertyObject("AdditionalResults", NoOptions, Host.Array("", new PropertyObject("NI.SYSTEMLINK.TESTMONITOR.FILE", "file-a")));
                var main = Host.Step(1, "Main", "Passed", totalTime: 7.5);
                // The top-level step's file-ID array holds file-b, an empty entry, and file-a
                // again.
                var fileIds = Host.Array("NI.SYSTEMLINK.TESTMONITOR.FILE", new PropertyObject("", "file-b"), new PropertyObject("", ""), new PropertyObject("", "file-a"));
                main.SetPropertyObject("AdditionalResults", NoOptions, Host.Array("", fileIds));

                // Main has parent 0, so it is the top-level step whose Passed status and 7.5 s
                // total time become the result's.
                host.Report((attach, 1), (main, 0));

                var result = Broker.TestMonitor.Results[host.Reporter.GetCurrentResultId()];
                Assert.Equal(StatusType.PASSED, result.Status.StatusType);
                Assert.Equal("Réussi", result.Status.StatusName);
                Assert.Equal(7.5, result.TotalTimeInSeconds);
                // From file-a, file-b, "" and file-a, the expected list keeps each non-empty ID
                // once, in the order file-a, file-b.
                Assert.Equal(new[] { "file-a", "file-b" }, result.FileIds);
            }
        }

        [Fact]
        public void WithReportDataOffNothingReachesTheService()
        {
            // Host still asserts that Start and Report return no error, so with ReportData off the
            // reports are accepted and then go nowhere.
            using (var host = new Host(reportData: false))
            {
                host.Start();
                host.Report((Host.Step(1, "Main", "Passed"), 0));

                Assert.Null(host.Reporter.GetCurrentResultId());
                Assert.Empty(Broker.TestMonitor.Results);
                Assert.Empty(Broker.TestMonitor.Steps);
            }
        }

        [Fact]
        public void RefusalOfAnOrphanStepIsLoggedNotThrown()
        {
            using (new DataFolder())
            {
                SystemControl.Initialize("skyline_master", true);
                using (var testMonitor = new TestMonitorAmqpApi())
                {
                    // A null return is expected here, together with the new result's ID.
                    Assert.Null(testMonitor.CreateTestResult(new ResultCreateRequest(), out var resultId));
                    var log = new StringWriter();
                    // Standard error is saved and restored in finally, so later tests keep the
                    // real stream even if CreateTestSteps throws.
                    var standardError = Console.Error;
                    Console.SetError(log);
                    try
                    {
                        // Parent 4 was never created within this result.
                        testMonitor.CreateTestSteps(new List<StepCreateRequest> { new StepCreateRequest { StepId = "5", ParentId = "4", ResultId = resultId } });
                    }
                    finally
                    {
                        Console.SetError(standardError);
                    }

                    // The refusal shows up only as this line on standard error; no exception
                    // reaches the caller.
                    Assert.Contains($"Parent step 4 does not exist in result {resultId}.", log.ToString());
                    Assert.Empty(Broker.TestMonitor.Steps);
                }
            }
        }
    }
}
