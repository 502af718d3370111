#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Errors = NationalInstruments.Skyline.TestMonitorClient.Errors;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    /// <summary>
    /// Contains all supported operations for use of the SystemLink REST API in a TestStand environment
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public sealed class Reporter : IDisposable
    {
        /// <summary>
        /// The thread count to use for uploading result files.
        /// </summary>
        public const int UploadThreadCount = 4;

        // This API object will be used to call REST APIs and to log errors received from them.
        private ITestMonitor _testMonitor;

        /// <summary>
        /// Built once per result by InitializeForResult and filled in by the first
        /// ProcessResultData call; later steps and updates read and mutate it.
        /// </summary>
        private ResultCreateRequest _result;
        private string _resultId;
        /// <summary>
        /// Step IDs already sent for the current result, so a step reported again is sent as an
        /// update rather than a second create.
        /// </summary>
        private HashSet<string> _createdStepIds;
        /// <summary>
        /// Zero means the next ProcessResultData call only creates the result and sends no steps;
        /// any later call sends steps.
        /// </summary>
        private int _numReports;

        private readonly string _systemName;
        private readonly List<TrackedReport> _reports;
        private string _minionId;
        private string _currentBatchId;
        private SocketStatusManager _socketStatusManager;

        private Dictionary<string, string> _localizedStatusStringBindings = new Dictionary<string, string>();

        // Used to determine if the object has been disposed already.
        private bool _disposed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="Reporter"/> class and checks to see if the TestStand system is managed by Salt
        /// </summary>
        /// <param name="errorOccurred">if an error occurs, this value will be set to true</param>
        /// <param name="errorCode">non-zero if an error occurs</param>
        /// <param name="errorMessage">non-null if an error occurs</param>
        public Reporter(out bool errorOccurred, out int errorCode, out string errorMessage)
        {
            errorOccurred = false;
            errorCode = 0;
            errorMessage = null;

            _systemName = Environment.MachineName;
            _reports = new List<TrackedReport>();
            // A null minion ID marks the system as unmanaged; the instance is still built and the
            // caller must check errorOccurred.
            _minionId = GetMinionId();

            if (_minionId == null)
            {
                errorOccurred = true;
                var error = Errors.TestMonitorClientErrorCodes.UnmanagedSystem;
                errorCode = error.NumericCode;
                errorMessage = error.ErrorCode.Message;
            }
        }

        /// <summary>
        /// Generates a new batch ID, which will be attached to all <see cref="ResultCreateRequest" />
        /// messages in the batch. This allows results in the data store to be logically grouped together.
        /// </summary>
        public string CreateBatchId()
        {
            // Shared with other sockets through SetCurrentBatchId, so every socket tags its result
            // with the same batch.
            _currentBatchId = Guid.NewGuid().ToString();
            return _currentBatchId;
        }

        /// <summary>
        /// Tell the plugin that batch ID we should be using, so that no matter
        /// what socket index this instance of TestStand is running, it will have the
        /// proper batch ID. This is required because TestStand's batch ID service
        /// and batch socket indices have no relation to SystemLink's batches.
        /// </summary>
        /// <param name="id">The ID of the batch to set</param>
        public void SetCurrentBatchId(string id)
        {
            _currentBatchId = id;
        }

        /// <summary>
        /// Prepares the plugin for the start of a result. Expected to be called before a result is started
        /// </summary>
        public void InitializeForResult()
        {
            _result = new ResultCreateRequest()
            {
                SystemId = _minionId,
                Keywords = new List<string>(),
                FileIds = new List<string>()
            };

            // Resetting the count makes the next report create a fresh result instead of adding
            // steps to the previous one.
            _numReports = 0;
            _createdStepIds = new HashSet<string>();
        }

        /// <summary>
        /// Gets the bound localization strings for the 'Status' TestStand variable
        /// </summary>
        /// <param name="done">Localized string to be bound to the 'Done' status</param>
        /// <param name="skipped">Localized string to be bound to the 'Skipped' status</param>
        /// <param name="passed">Localized string to be bound to the 'Passed' status</param>
        /// <param name="failed">Localized string to be bound to the 'Failed' status</param>
        /// <param name="error">Localized string to be bound to the 'Error' status</param>
        /// <param name="running">Localized string to be bound to the 'Running' status</param>
        /// <param name="looping">Localized string to be bound to the 'Looping' status</param>
        /// <param name="terminated">Localized string to be bound to the 'Terminated' status</param>
        /// <param name="waiting">Localized string to be bound to the 'Waiting' status</param>
        public void GetTestStandStatusLocalizationSettings(string done, string skipped, string passed, string failed, string error, string running, string looping, string terminated, string waiting)
        {
            // Keys are the status names as TestStand formats them; GetStepFromPropertyObject looks
            // a formatted status up here and ProcessResultMetadata reads "Running" directly, so
            // this must be called before the first report.
            _localizedStatusStringBindings = new Dictionary<string, string>()
            {
                {"Done", done},
                {"Skipped", skipped},
                {"Passed", passed},
                {"Failed", failed},
                {"Error", error },
                {"Running", running },
                {"Looping", looping },
                {"Terminated", terminated },
                {"Waiting", waiting}
            };
        }

        /// <summary>
        /// The information in this function is not expected to change after the first report.
        /// </summary>
        /// <param name="startTime">the sequence execution's start time</param>
        /// <param name="startDate">the sequence execution's start date</param>
        /// <param name="uut">the sequence execution's UUT</param>
        /// <param name="programFile">the program's sequence file</param>
        /// <param name="loginName">the user who started the sequence</param>
        /// <param name="processModelName">the name of the process model being executed</param>
        /// <param name="socketCount">the number of sockets for the current run</param>
        private void ProcessResultMetadata(PropertyObject startTime, PropertyObject startDate, PropertyObject uut, string programFile, string loginName, string processModelName, int socketCount)
        {
            _result.ProgramName = Path.GetFileName(programFile);
            // Throws KeyNotFoundException if GetTestStandStatusLocalizationSettings has not been
            // called yet.
            _result.Status = new Status() { StatusType = StatusType.RUNNING, StatusName = _localizedStatusStringBindings["Running"] };
            // Step start times are added as offsets to this value, so steps carry only their
            // relative start time; the real start time goes into the nitmTestStandStartTime
            // property.
            _result.StartedAt = DateTime.MinValue;
            _result.Properties = new Dictionary<string, string>()
            {
                {
                    "nitmSource", "niteststand"
                },
                {
                    "nitmTestStandStartTime", GetDateTimeFromTestStandFormat(startTime, startDate).ToUniversalTime().ToString("o")
                }
            };
            _result.Operator = loginName;

            _result.SerialNumber = uut.GetValString("SerialNumber");
            var batchSerialNumber = uut.GetValString("BatchSerialNumber");
            if (!string.IsNullOrEmpty(batchSerialNumber))
            {
                _result.Properties.Add("nitmBatchSerialNumber", batchSerialNumber);
            }

            // A negative index means there is no socket, so the property is left out.
            var socketIndex = (int)uut.GetValNumber("TestSocketIndex");
            if (socketIndex >= 0)
            {
                _result.Properties.Add("nitmTestSocketIndex", socketIndex.ToString());
            }

            if (!string.IsNullOrEmpty(processModelName))
            {
                _result.Properties.Add("nitmProcessModel", processModelName);
                if (processModelName == "Batch")
                {
                    // Only the batch process model gets a batch ID; it is null if no batch ID was
                    // created or set.
                    _result.Properties.Add("nitmBatchId", _currentBatchId);
                }
            }

            _result.Properties.Add("nitmTestSocketCount", socketCount.ToString());
        }

        /// <summary>
        /// Processes all of the sequence results and creates a test result if it hasn't already
        /// done so. Updates the completion percentage of the test result if the execution is
        /// still ongoing, creates each respective step and step hierarchy, and marks the test
        /// result as such if the overall execution is complete.
        /// </summary>
        /// <param name="deltaResults">the array of step results that changed since the last report</param>
        /// <param name="startTime">the sequence execution's start time</param>
        /// <param name="startDate">the sequence execution's start date</param>
        /// <param name="uut">the UUT for the sequence execution</param>
        /// <param name="parentIds">the array of IDs of each changed step's parent</param>
        /// <param name="programFile">the program sequence file of the execution</param>
        /// <param name="loginName">the user login name of the execution</param>
        /// <param name="processModelName">The name of the process model that was executed.</param>
        /// <param name="socketCount">number of test sockets</param>
        /// <param name="errorOccurred">if an error occurs, this value will be set to true</param>
        /// <param name="errorCode">non-zero if an error occurs</param>
        /// <param name="errorMessage">non-null if an error occurs</param>
        [SuppressMessage(category: "Microsoft.Naming",
            checkId: "CA1726:UsePreferredTerms",
            MessageId = "login",
            Justification = "Matches preexisting variable name in TestStand")]
        public void ProcessResultData(PropertyObject deltaResults, PropertyObject startTime,
            PropertyObject startDate, PropertyObject uut, PropertyObject parentIds, string programFile,
            string loginName, string processModelName, int socketCount, out bool errorOccurred, out int errorCode, out string errorMessage)
        {
            errorOccurred = false;
            errorCode = 0;
            errorMessage = null;

            // The first report only creates the result and the socket status manager; any
            // deltaResults passed with it are not processed.
            if (_numReports < 1)
            {
                ProcessResultMetadata(startTime, startDate, uut, programFile, loginName, processModelName, socketCount);
                if (GlobalPluginOptions.Instance.DataReportingFeatureEnabled)
                {
                    // If reporting is disabled, _resultId keeps its previous value, which is null
                    // for a new instance.
                    var error = _testMonitor.CreateTestResult(_result, out _resultId);
                    if (error != null)
                    {
                        errorOccurred = true;
                        errorMessage = error.Code.Message;
                    }
                }

                if (errorOccurred)
                {
                    return;
                }

                // The socket status manager needs to be given a new result ID,
                // so that it can begin updating the status with the active
                // result.
                try
                {
                    // The socket status manager is replaced for each new result, the previous one
                    // disposed, and keeps the result ID it is given here.
                    _socketStatusManager?.Dispose();
                    _socketStatusManager = new SocketStatusManager(_resultId, _result, _systemName, StatusType.RUNNING);
                }
                catch (SkylineException e)
                {
                    ConvertToClientError(e, out errorOccurred, out errorCode, out errorMessage);
                }

                if (errorOccurred)
                {
                    return;
                }

                // Only counted on success, so a failed first report leaves the count at zero and
                // the next call tries to create the result again.
                _numReports++;
                return;
            }

            var arraySize = deltaResults.GetNumElements();
            var createRequests = new List<StepCreateRequest>();
            var updateRequests = new List<StepUpdateRequest>();

            for (int i = 0; i < arraySize; i++)
            {
                var result = deltaResults.GetPropertyObjectByOffset(i);
                var parentId = (int)parentIds.GetValNumberByOffset(i);

                // Thread-complete markers are not steps and are never sent.
                if (result.Exists("TS.ThreadComplete"))
                {
                    continue;
                }

                var createRequest = GetStepFromPropertyObject(result, parentId);

                // The same TS.Id appearing again, even within one batch of deltas, becomes an
                // update because the ID is recorded as soon as it is queued for creation.
                if (_createdStepIds.Contains(createRequest.StepId))
                {
                    updateRequests.Add(ConvertToUpdate(createRequest));
                }
                else
                {
                    createRequests.Add(createRequest);
                    _createdStepIds.Add(createRequest.StepId);
                }
            }

            if (GlobalPluginOptions.Instance.DataReportingFeatureEnabled)
            {
                // Creates go first so that updates to steps in this batch never arrive before the
                // step exists.
                _testMonitor.CreateTestSteps(createRequests);
                _testMonitor.UpdateTestSteps(updateRequests);
            }

            _numReports++;
        }

        /// <summary>
        /// Called after the sequence execution has completed - handles uploading any of the execution's associated result files
        /// </summary>
        public void ProcessResultsFile()
        {
            if (!GlobalPluginOptions.Instance.ReportFileUploadingFeatureEnabled)
            {
                // Do not upload result files.
                return;
            }

            var reportGroupIndex = 0;
            // Round-robin split into at most four groups; for example, reports 0..5 give groups
            // {0,4}, {1,5}, {2}, {3}.
            var reportGroups = _reports.GroupBy(report => reportGroupIndex++ % UploadThreadCount)
                .Select(reportGroup => reportGroup.AsEnumerable());

            var threads = new List<Thread>();
            foreach (var reportGroup in reportGroups)
            {
                var reportFileUploader = new ReportFileUploader(reportGroup);
                var reportThread = new Thread(reportFileUploader.Report);
                reportThread.Start();
                threads.Add(reportThread);
            }

            foreach (var thread in threads)
            {
                // Blocks until every upload finishes, so the caller does not return with uploads
                // still running.
                thread.Join();
            }
        }

        /// <summary>
        /// Ensures that the plugin no longer has a connection to the message broker once shutting down
        /// </summary>
        public void Shutdown()
        {
            SystemControl.Shutdown();
        }

        /// <summary>
        /// Used for initializing the SystemLink Skyline messaging library
        /// </summary>
        /// <param name="errorOccurred">if an error occurs, this value will be set to true</param>
        /// <param name="errorCode">non-zero if an error occurs</param>
        /// <param name="errorMessage">non-null if an error occurs</param>
        public void Initialize(out bool errorOccurred, out int errorCode, out string errorMessage)
        {
            errorOccurred = false;
            errorCode = 0;
            errorMessage = null;
            try
            {
                SystemControl.Initialize("skyline_master", true);
            }
            catch(SkylineException e)
            {
                ConvertToClientError(e, out errorOccurred, out errorCode, out errorMessage);
            }
        }

        /// <summary>
        /// Used to create and initialize a message service for communicating with the SystemLink test monitor API library
        /// used by plugin functions in order to communicate with the application server.
        /// </summary>
        /// <param name="errorOccurred">if an error occurs, this value will be set to true</param>
        /// <param name="errorCode">non-zero if an error occurs</param>
        /// <param name="errorMessage">non-null if an error occurs</param>
        public void CreateMessageService(out bool errorOccurred, out int errorCode, out string errorMessage)
        {
            errorOccurred = false;
            errorCode = 0;
            errorMessage = null;
            try
            {
                // Must be called before any report, because ProcessResultData uses _testMonitor
                // without a null check.
                _testMonitor = new WeaklyOrderedTestMonitorApi(new TestMonitorAmqpApi());
            }
            catch (SkylineException e)
            {
                ConvertToClientError(e, out errorOccurred, out errorCode, out errorMessage);
            }
        }

        /// <summary>
        /// Stores file path and ID of the report for the result file to be uploaded at the end of the execution
        /// </summary>
        /// <param name="plugins">the list of runtime plugins for the TestStand sequence context</param>
        /// <param name="runtimeVariables">the runtime variables for the TestStand sequence context</param>
        /// <param name="socketIndex">the test socket index</param>
        public void TrackReportPath(PropertyObject plugins, PropertyObject runtimeVariables, int socketIndex)
        {
            if (!GlobalPluginOptions.Instance.ReportFileUploadingFeatureEnabled)
            {
                // Do not track the report path if we won't use it.
                return;
            }

            var defaultReporter = GetDefaultReporterReference(plugins);

            if (defaultReporter == null)
            {
                return;
            }

            try
            {
                // socketIndex must be a valid offset into PerSocket; a COM error here is swallowed
                // below and nothing is tracked.
                var path = defaultReporter
                    .GetPropertyObject("PluginSpecific.RuntimeVariables.PerSocket")
                    .GetPropertyObjectByOffset(socketIndex)
                    .GetValString("Path");

                // CurrentRunId refers to the Current Run that just got finished.
                var resultId = runtimeVariables.GetValString("CurrentRunId");

                if (GlobalPluginOptions.Instance.ReportFileUploadingFeatureEnabled && !string.IsNullOrEmpty(path))
                {
                    _reports.Add(new TrackedReport
                    {
                        ReportFilepath = path,
                        ResultId = resultId
                    });
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // If we can't get the report from TestStand, there's nothing to do.
            }
        }

        /// <summary>
        /// Returns the result ID of _result
        /// </summary>
        public string GetCurrentResultId()
        {
            return _resultId;
        }

        private static DateTime GetDateTimeFromTestStandFormat(PropertyObject time, PropertyObject date)
        {
            var year = (int)date.GetValNumber("Year");
            var month = (int)date.GetValNumber("Month");
            // TestStand keeps the day of the month in MonthDay.
            var day = (int)date.GetValNumber("MonthDay");
            var hours = (int)time.GetValNumber("Hours");
            var minutes = (int)time.GetValNumber("Minutes");
            var seconds = (int)time.GetValNumber("Seconds");
            var milliseconds = (int)time.GetValNumber("Milliseconds");

            // Has no DateTimeKind, so ToUniversalTime treats it as local time.
            return new DateTime(year, month, day, hours, minutes, seconds, milliseconds);
        }

        private static PropertyObject GetDefaultReporterReference(PropertyObject pluginList)
        {
            var numPlugins = pluginList.GetNumElements();
            for (int i = 0; i < numPlugins; i++)
            {
                try
                {
                    var plugin = pluginList.GetPropertyObjectByOffset(i);
                    // The plugin is recognized by its sequence file name; the first match is
                    // returned.
                    if (plugin.GetValString("Base.SequenceFileName") == "NI_ReportGenerator.seq")
                    {
                        return plugin;
                    }
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // Ignore
                    // This happens when attempting to get a non-object element from the list as an object.
                    // Essentially, downcasting failed. It's expected as there
                    // may be any number of non-object elements in the list.
                }
            }
            return null;
        }

        private StepCreateRequest GetStepFromPropertyObject(PropertyObject result, int parentId)
        {
            var status = result.GetFormattedValue("Status");

            StatusType resultType;
            // A status is mapped only when it is both a localization key and a StatusType name;
            // anything else is sent as CUSTOM, keeping its raw text.
            if (_localizedStatusStringBindings.TryGetValue(status, out var statusName) == true &&
                Enum.TryParse<StatusType>(status, true, out resultType))
            {
                status = statusName;
            }
            else
            {
                resultType = StatusType.CUSTOM;
            }

            var step = new StepCreateRequest()
            {
                StepId = GetStepId(result).ToString(),
                Name = result.GetFormattedValue("TS.StepName"),
                ParentId = parentId < 1 ? null : parentId.ToString(),
                ResultId = _resultId,
                StartedAt = _result.StartedAt.AddSeconds(result.GetValNumber("TS.StartTime")),
                Status = new Status()
                {
                    StatusName = status,
                    StatusType = resultType,
                },
                StepType = result.GetFormattedValue("TS.StepType"),
                TotalTimeInSeconds = result.GetValNumber("TS.TotalTime"),
                DataModel = "TestStand",
                Data = StepDataBuilder.Build(result)
            };

            // Every step, nested or not, adds its file IDs to the result, so the list only grows
            // over the run.
            _result.FileIds = GetFileIds(result);

            // The top level result has all of the same
            // results as its first step.
            if (parentId >= 1)
            {
                return step;
            }

            // A top-level step stands for the whole result, so its status and total time are
            // copied to the result and to the socket status.
            _result.Status = step.Status;

            if (GlobalPluginOptions.Instance.DataReportingFeatureEnabled)
            {
                _testMonitor.UpdateTestResult(
                    new ResultUpdateRequest()
                    {
                        Id = _resultId,
                        FileIds = _result.FileIds,
                        Keywords = _result.Keywords,
                        ProgramName = _result.ProgramName,
                        Properties = _result.Properties,
                        StartedAt = _result.StartedAt,
                        TotalTimeInSeconds = step.TotalTimeInSeconds,
                        Status = _result.Status,
                        SystemId = _result.SystemId
                    });
            }

            _socketStatusManager.CurrentStatus = step.Status.StatusType;
            return step;
        }

        private static int GetStepId(PropertyObject step)
        {
            return (int)step.GetValNumber("TS.Id");
        }

        private string GetMinionId()
        {
            if (!string.IsNullOrEmpty(_minionId))
            {
                return _minionId;
            }

            var path = Path.Combine(Path.GetDirectoryName(SkylinePathConstants.ApplicationDataDirectory), "salt", "conf", "minion_id");

            try
            {
                // Trimmed because the file may end in a newline.
                _minionId = File.ReadAllText(path).Trim();
                return _minionId;
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException || e is IOException || e is UnauthorizedAccessException)
            {
                // Always a no-op when called from the constructor, because _testMonitor has not
                // been set yet.
                _testMonitor?.LogError("Could not access a minion ID for the current system.");
            }

            return null;
        }

        private List<string> GetFileIds(PropertyObject result)
        {
            try
            {
                var additionalResults = result.GetPropertyObject("AdditionalResults");
                var numResults = additionalResults.GetNumElements();

                for (int i = 0; i < numResults; i++)
                {
                    var additionalResult = additionalResults.GetPropertyObjectByOffset(i);

                    if (additionalResult.Name == "NI.SYSTEMLINK.TESTMONITOR.FILE")
                    {
                        try
                        {
                            // Reading a scalar value throws for an array, which is handled in the
                            // catch below.
                            var output = PropertyObjectToString(additionalResult);
                            if (!_result.FileIds.Contains(output))
                            {
                                _result.FileIds.Add(output);
                            }
                        }
                        catch (System.Runtime.InteropServices.COMException)
                        {
                            // It's possible for the array of file IDs
                            // to be dumped as an array.
                            var elementCount = additionalResult.GetNumElements();
                            for (int j = 0; j < elementCount; j++)
                            {
                                var fileIdProperty = additionalResult.GetPropertyObjectByOffset(j);
                                var output = PropertyObjectToString(fileIdProperty);

                                // Blank entries are skipped here only, not in the scalar branch
                                // above.
                                if(!string.IsNullOrEmpty(output) &&
                                    !_result.FileIds.Contains(output))
                                {
                                    _result.FileIds.Add(output);
                                }
                            }
                        }
                    }
                }

                return _result.FileIds;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // A step without AdditionalResults leaves the file IDs unchanged.
                return _result.FileIds;
            }
        }

        private string PropertyObjectToString(PropertyObject propertyObject)
        {
            // An empty lookup string reads the value of the object itself.
            return propertyObject.GetValString("");
        }

        private static void ConvertToClientError(SkylineException exception, out bool errorOccurred, out int errorCode, out string errorMessage)
        {
            errorOccurred = true;
            var error = Errors.TestMonitorClientErrorCodes.LookupSkylineErrorCode(exception.Code);
            if (error != null)
            {
                errorCode = error.NumericCode;
                errorMessage = error.ErrorCode.Message;
            }
            else
            {
                // This is a little odd for the clients to handle, since this plugin is configured to use the client error codes...
                errorCode = 0;
                errorMessage = exception.Code.Message;
            }
        }

        private static StepUpdateRequest ConvertToUpdate(StepCreateRequest createRequest)
        {
            return new StepUpdateRequest()
            {
                StepId = createRequest.StepId,
                Name = createRequest.Name,
                ResultId = createRequest.ResultId,
                StepType = createRequest.StepType,
                StartedAt = createRequest.StartedAt,
                Status = createRequest.Status,
                DataModel = createRequest.DataModel,
                Data = createRequest.Data
            };

        }

        /// <summary>
        /// Implementation of the IDisposable pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _testMonitor and _socketStatusManager instances implement IDisposable and
        /// should be disposed, but FxCop misidentifies it because they aren't initialized in the constructor.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_testMonitor", Justification = "Code analysis bug, the field is being disposed")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_socketStatusManager", Justification = "Code analysis bug, the field is being disposed")]
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _testMonitor?.Dispose();
                _socketStatusManager?.Dispose();

                // Set only when disposing, so a call with false leaves the object open to a later
                // full dispose.
                _disposed = true;
            }
        }
    }

    /// <summary>
    /// A record class which keeps track of filepaths to reports and the associated result IDs generated
    /// throughout the execution.
    /// </summary>
    struct TrackedReport
    {
        public string ResultId { get; set; }
        public string ReportFilepath { get; set; }
    }
}
