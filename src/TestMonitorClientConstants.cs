using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    /// <summary>
    /// The Skyline Test Manager client will assume certain properties to be present on the various step types of
    /// TestStand execution, which are defined here. TestStand file creation can set these metadata values on steps
    /// to imbue them with additional expected information.
    /// </summary>
    public static class TestMonitorClientConstants
    {
        /// <summary>
        /// The default timeout of any request scheduled through the Test Monitor Client- 30 seconds.
        /// </summary>
        public const int GlobalDefaultTimeoutMilliseconds = 30000;

        /// <summary>
        /// Separates TestStand metadata from other properties on the step.
        /// </summary>
        public const string StepMetadataPrefix = "TS";

        /// <summary>
        /// TestStand step field containing the program name used to identify a sequence type step.
        /// </summary>
        public const string StepProgramName = "TS.SequenceCall";

        /// <summary>
        /// TestStand step field containing the name of a post test action.
        /// </summary>
        public const string StepPostAction = "TS.PostAction";

        /// <summary>
        /// TestStand step field containing the name of a step informing this process when a thread has terminated.
        /// </summary>
        public const string StepThreadComplete = "TS.ThreadComplete";

        /// <summary>
        /// TestStand step field containing a step's internal reference ID.
        /// </summary>
        public const string StepInternalId = "TS.Id";

        /// <summary>
        /// TestStand step field containing the step's status.
        /// </summary>
        public const string StepStatus = "Status";

        /// <summary>
        /// TestStand step field containing a step's name.
        /// </summary>
        public const string StepName = "TS.StepName";

        /// <summary>
        /// TestStand step field containing when a step started.
        /// </summary>
        public const string StepStartTime = "TS.StartTime";

        /// <summary>
        /// TestStand step field containing the time till a step ended.
        /// </summary>
        public const string StepTotalTime = "TS.TotalTime";

        /// <summary>
        /// TestStand step field containing the module run-time of a step.
        /// </summary>
        public const string StepModuleTime = "TS.ModuleTime";

        /// <summary>
        /// TestStand step field containing the name of the enclosing step group (SetUp, Main, CleanUp).
        /// </summary>
        public const string StepGroup = "TS.StepGroup";

        /// <summary>
        /// TestStand step field containing a step's unique ID.
        /// </summary>
        public const string StepId = "TS.StepId";

        /// <summary>
        /// TestStand step field containing the type of a step.
        /// </summary>
        public const string StepType = "TS.StepType";

        /// <summary>
        /// TestStand step field containing a step's result report text.
        /// </summary>
        public const string StepReportText = "ReportText";

        /// <summary>
        /// TestStand step field containing an array of measurements for a step.
        /// </summary>
        public const string StepMeasurementArray = "Measurement";

        /// <summary>
        /// Within a measurement, the element containing a numeric measurement value.
        /// </summary>
        public const string StepNumericMeasurementValue = "Numeric";
        
        /// <summary>
        /// Within a measurement, the element containing a string measurement value.
        /// </summary>
        public const string StepStringMeasurementValue = "String";

        /// <summary>
        /// TestStand step field containing an array of additional step properties.
        /// </summary>
        public const string StepAdditionalResultsArray = "AdditionalResults";

        /// <summary>
        /// Numeric measurement field - contains either a numeric or string value.
        /// </summary>
        public const string MeasurementDataValue = "Data";

        /// <summary>
        /// Numeric measurement field - contains its units to support unit conversion.
        /// </summary>
        public const string MeasurementUnits = "Units";

        /// <summary>
        /// Numeric measurement field - contains the kind of comparison its value is.
        /// </summary>
        public const string MeasurementComparisonType = "Comp";

        /// <summary>
        /// Numeric measurement field - contains its limits.
        /// </summary>
        public const string MeasurementLimitsPrefix = "Limits";

       
        /// <summary>
        /// Numeric measurement field - contains the low numeric limit.
        /// </summary>
        public const string MeasurementLowLimit = "Limits.Low";

        /// <summary>
        /// Numeric measurement field - contains the high numeric limit.
        /// </summary>
        public const string MeasurementHighLimit = "Limits.High";

        /// <summary>
        /// Numeric measurement field - contains the string limit to compare concretely against.
        /// </summary>
        public const string MeasurementStringLimit = "Limits.String";

        /// <summary>
        /// Numeric measurement field - contains the nominal limit for comparisons that compare against a nominal value.
        /// </summary>
        public const string MeasurementNominalLimit = "Limits.Nominal";

        /// <summary>
        /// Time field- time in text.
        /// </summary>
        public const string TimeTextName = "Text";

        /// <summary>
        /// Time field - the numeric hour component.
        /// </summary>
        public const string TimeHoursName = "Hours";

        /// <summary>
        /// Time field - the numeric minutes component.
        /// </summary>
        public const string TimeMinutesName = "Minutes";

        /// <summary>
        /// Time field - the numeric seconds component.
        /// </summary>
        public const string TimeSecondsName = "Seconds";

        /// <summary>
        /// Time field - the numeric milliseconds component.
        /// </summary>
        public const string TimeMillisecondsName = "Milliseconds";

        /// <summary>
        /// Date field - date in text.
        /// </summary>
        public const string DateTextName = "Text";

        /// <summary>
        /// Date field - shortened text.
        /// </summary>
        public const string DateShortTextName = "ShortText";
       
        /// <summary>
        /// Date field - numeric year.
        /// </summary>
        public const string DateYearName = "Year";

        /// <summary>
        /// Date field - numeric month.
        /// </summary>
        public const string DateMonthName = "Month";

        /// <summary>
        /// Date field - numeric month-day.
        /// </summary>
        public const string DateMonthDayName = "MonthDay";
       
        /// <summary>
        /// Date field - numeric week day.
        /// </summary>
        public const string DateWeekdayName = "WeekDay";

        /// <summary>
        /// UUT field - UUT serial number.
        /// </summary>
        public const string UutSerialNumber = "SerialNumber";

        /// <summary>
        /// UUT field - UUT loop index.
        /// </summary>
        public const string UutLoopIndex = "UUTLoopIndex";

        /// <summary>
        /// UUT field - UUT batch serial number.
        /// </summary>
        public const string UutBatchSerialNumber = "BatchSerialNumber";

        /// <summary>
        /// UUT field - UUT test socket index.
        /// </summary>
        public const string UutTestSocketIndex = "TestSocketIndex";

        /// <summary>
        /// UUT field - UUT part number.
        /// </summary>
        public const string UutPartNumber = "PartNumber";

        /// <summary>
        /// Field in a process options step that contains the name of the file it's loading.
        /// </summary>
        public const string PluginSequenceFileName = "Base.SequenceFileName";

        /// <summary>
        /// Field in a process options step containing a list of runtime variables.
        /// </summary>
        public const string PerSocketPluginList = "PluginSpecific.RuntimeVariables.PerSocket";

        /// <summary>
        /// Field containing the default report file path.
        /// </summary>
        public const string DefaultReportFilePath = "Path";

        /// <summary>
        /// File-name to check for to power the default report generation.
        /// </summary>
        public const string DefaultReportProgramName = "NI_ReportGenerator.seq";

        /// <summary>
        /// Name of the field in RunContext.Propreties that points to the current result id value.
        /// </summary>
        public const string CurrentThreadLatestRunId = "CurrentRunId";

        /// <summary>
        /// Path to be appended to PluginSpecificOptionsPath that contains a value for whether results will upload automatically.
        /// </summary>
        public const string ReportDataOptionPath = "ReportData";

        /// <summary>
        /// Path to be appended to PluginSpecificOptionsPath that contains a value for whether test report data is uploaded with each sequence execution.
        /// </summary>
        public const string UploadReportFileOptionPath = "UploadReportFile";

        /// <summary>
        /// Path to be appended to PluginSpecificOptionsPath that contains a value for whether system status tags will be produced for the test execution.
        /// </summary>
        public const string SystemStatusTagOptionPath = "SetSystemStatusTags";

        /// <summary>
        /// The path to the PluginSpecificOptions step group from a process model options step.
        /// </summary>
        public const string PluginSpecificOptionsPath = "Parameters.ModelPlugin.PluginSpecific.Options.";

        /// <summary>
        /// The prefix all TestMonitor Client supplied properties will place on the result create request.
        /// </summary>
        public const string ResultPropertyPrefix = "nitm";

        /// <summary>
        /// The key for the result property denoting the plugin that uploaded this result.
        /// </summary>
        public const string ResultPropertySourceKey = "nitmSource";

        /// <summary>
        /// The value our plugin will upload as a result attribute so the the file ingestion service
        /// may know that it is responsible for ingesting a complete test result.
        /// </summary>
        public const string ResultPropertySourceValue = "niteststand";

        /// <summary>
        /// Implementation details of how TestStand powers value counting to the skyline operator value.
        /// </summary>
        public const string ResultPropertyOperatorKey = "nitmOperator";

        /// <summary>
        /// Implementation details of how TestStand provides UUT information to the serial number.
        /// </summary>
        public const string ResultPropertySerialNumberKey = "nitmSerialNumber";

        /// <summary>
        /// Implementation details of how TestStand provides batch serial numbers.
        /// </summary>
        public const string ResultPropertyBatchSerialNumberKey = "nitmBatchSerialNumber";

        /// <summary>
        /// TestStand executing machine's networking name.
        /// </summary>
        public const string ResultPropertySystemNameKey = "nitmSystemName";

        /// <summary>
        /// TestStand test socket index for the current execution.
        /// </summary>
        public const string ResultPropertyTestSocketIndexKey = "nitmTestSocketIndex";

        /// <summary>
        /// TestStand process model name for the current execution.
        /// </summary>
        public const string ResultPropertyProcessModelNameKey = "nitmProcessModel";

        /// <summary>
        /// TestStand batch ID for the current execution.
        /// </summary>
        public const string ResultPropertyBatchIdKey = "nitmBatchId";

        /// <summary>
        /// TestStand: the number of total sockets active for the current execution.
        /// </summary>
        public const string ResultPropertySocketCount = "nitmTestSocketCount";

        /// <summary>
        /// TestStand: the time at which the TestStand engine was started.
        /// </summary>
        public const string ResultPropertyTestStandStartTime = "nitmTestStandStartTime";

        /// <summary>
        /// In a file attachment result_data field, this represents the field containing the name of the file.
        /// This field is informational to the user to identify the file without needing to parse it.
        /// </summary>
        public const string FileIngestionFileNameKey = "Name";

        /// <summary>
        /// Path separator string for constructing tag paths
        /// </summary>
        public const string StatusTagPathSeparator = ".";

        /// <summary>
        /// The test monitor identifier portion of a status tag path
        /// </summary>
        public const string StatusTagPathTestMonitorIdentifier = "TestMonitor";

        /// <summary>
        /// The tag path identifier for marking status tag paths
        /// </summary>
        public const string StatusTagPathStatusIdentifier = "Status";

        /// <summary>
        /// Status tag property named for the program name of a result.
        /// </summary>
        public const string StatusTagPropertyProgramNameKey = "nitmProgramName";

        /// <summary>
        /// Status tag property named for the result id of the result that last updated 
        /// this status tag
        /// </summary>
        public const string StatusTagPropertyResultIdKey = "nitmResultId";

        /// <summary>
        /// Status tag property for hostname that this socket status is running on
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "Hostname", Justification = "Hostname as one word is already prolific")]
        public const string StatusTagPropertyHostnameKey = "nitmHostname";

        /// <summary>
        /// Status tag keyword identifier that allows nitmSocketStatus tags to be distinguishable using only keywords
        /// without needing to inspect the path (because status tags are being used as the locator anyway)
        /// </summary>
        public const string StatusTagKeywordIdentifier = "nitmSocketStatus";

        /// <summary>
        /// Socket index that is explicit to be marked when the socket status manager is running in singlethreaded mode.
        /// </summary>
        public const string SingleThreadedPathSocketIndex = "0";

        /// <summary>
        /// Socket count that is explicitly marked when the socket status manager is running in singlethreaded mode.
        /// </summary>
        public const string SingleThreadedSocketCount = "1";

        /// <summary>
        /// Status type indicating that a socket is stale and has been marked by disabled (but still retained as part of history).
        /// </summary>
        public const string DisabledSocketStatus = "Disabled";

        // The following constants correspond to the data_parameter schema within the results messages

        /// <summary>
        /// Key for name of the data parameter (e.g. metadata key)
        /// </summary>
        public const string DataParameterNameKey = "name";

        /// <summary>
        /// The status of the data paramerter (e.g. currently specifically applies for measurements).
        /// </summary>
        public const string DataParameterStatusKey = "status";

        /// <summary>
        /// Key for measurement value of data parameter
        /// </summary>
        public const string DataParameterMeasurementKey = "measurement";

        /// <summary>
        /// Key for units used by data parameter's measurement value
        /// </summary>
        public const string DataParameterUnitsKey = "units";

        /// <summary>
        /// Key for nominal value of data parameter's measurement
        /// </summary>
        public const string DataParameterNominalValueKey = "nominalValue";

        /// <summary>
        /// Key for low limit value of data parameter's measurement
        /// </summary>
        public const string DataParameterLowLimitKey = "lowLimit";

        /// <summary>
        /// Key for high limit value of data parameter's measurement
        /// </summary>
        public const string DataParameterHighLimitKey = "highLimit";

        /// <summary>
        /// Key for comparison type of data parameter's measurement value
        /// </summary>
        public const string DataParameterComparisonTypeKey = "comparisonType";

        /// <summary>
        /// The system link client service name of the data reporting client.
        /// </summary>
        public const string DataReportingClientServiceName = "TestStand Data Reporting Client";

        /// <summary>
        /// The system link client service name of the status tag client.
        /// </summary>
        public const string StatusTagClientServiceName = "TestStand Status Tag Client";

        /// <summary>
        /// The system link client service name of the file upload client.
        /// </summary>
        public const string FileUploadClientServiceName = "TestStand File Client";

        //// This section contains various agreed upon status, backend model names, and plugin additionalresult names that cannot be changed without breaking the backend model.

        // The names of each step status agreed upon with the backend model.
        /// <summary>
        /// Name of the DONE step status.
        /// </summary>
        public const string DoneStatusName = "Done";

        /// <summary>
        /// Name of the SKIPPED step status.
        /// </summary>
        public const string SkippedStatusName = "Skipped";

        /// <summary>
        /// Name of the PASSED step status.
        /// </summary>
        public const string PassedStatusName = "Passed";

        /// <summary>
        /// Name of the FAILED step status.
        /// </summary>
        public const string FailedStatusName = "Failed";

        /// <summary>
        /// Name of the ERROR step status.
        /// </summary>
        public const string ErrorStatusName = "Error";

        /// <summary>
        /// Name of the RUNNING step status.
        /// </summary>
        public const string RunningStatusName = "Running";

        /// <summary>
        /// Name of the LOOPING status.
        /// </summary>
        public const string LoopingStatusName = "Looping";

        /// <summary>
        /// Name of the TERMINATED status.
        /// </summary>
        public const string TerminatedStatusName = "Terminated";

        /// <summary>
        /// Name of the WAITING status.
        /// </summary>
        public const string WaitingStatusName = "Waiting";

        /// <summary>
        /// Name of the CUSTOM status.
        /// </summary>
        public const string CustomStatusName = "Custom";

        /// <summary>
        /// Name of the sequential process model, for user-facing messages.
        /// </summary>
        public const string SequentialProcessModelName = "Sequential";

        /// <summary>
        /// Name of the batch process model, for user-facing messages.
        /// </summary>
        public const string BatchProcessModelName = "Batch";

        /// <summary>
        /// Name of the parallel process model, for user-facing messages.
        /// </summary>
        public const string ParallelProcessModelName = "Parallel";

        /// <summary>
        /// Name of the additional result that marks a file attachment to upload.
        /// </summary>
        public const string FileAttachmentAdditionalResultName = "NI.SYSTEMLINK.TESTMONITOR.FILE";

        /// <summary>
        /// Name of the process model that should be reported as this test monitor's result for new model ingestion.
        /// </summary>
        public const string TestMonitorDataModelName = "TestStand";
    }
}
