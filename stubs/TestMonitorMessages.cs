// Stand-in for the bus library's test monitor messages: results, steps, and their replies.
using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages
{
    public enum StatusType
    {
        RUNNING,
        CUSTOM,
        DONE,
        SKIPPED,
        PASSED,
        FAILED,
        ERROR,
        LOOPING,
        TERMINATED,
        WAITING
    }

    public class Status
    {
        public StatusType StatusType { get; set; }
        public string StatusName { get; set; }
    }

    public class StepData
    {
        public string Text { get; set; }
        public List<Dictionary<string, string>> Parameters { get; set; }
    }

    public class ResultCreateRequest
    {
        public string ProgramName { get; set; }
        public Status Status { get; set; }
        public string SystemId { get; set; }
        public string Operator { get; set; }
        public string SerialNumber { get; set; }
        public DateTime StartedAt { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public List<string> Keywords { get; set; }
        public List<string> FileIds { get; set; }
    }

    /// <summary>
    /// A stored result, as the service keeps and returns it.
    /// </summary>
    public class TestResult : ResultCreateRequest
    {
        public string Id { get; set; }
        public double TotalTimeInSeconds { get; set; }
    }

    /// <summary>
    /// An update carries only the fields it sets; the others stay null.
    /// </summary>
    public class ResultUpdateRequest
    {
        public string Id { get; set; }
        public string ProgramName { get; set; }
        public Status Status { get; set; }
        public string SystemId { get; set; }
        public DateTime? StartedAt { get; set; }
        public double? TotalTimeInSeconds { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public List<string> Keywords { get; set; }
        public List<string> FileIds { get; set; }
    }

    public class StepCreateRequest
    {
        public string StepId { get; set; }
        public string ParentId { get; set; }
        public string ResultId { get; set; }
        public string Name { get; set; }
        public string StepType { get; set; }
        public DateTime StartedAt { get; set; }
        public double TotalTimeInSeconds { get; set; }
        public Status Status { get; set; }
        public string DataModel { get; set; }
        public StepData Data { get; set; }
    }

    public class StepUpdateRequest
    {
        public string StepId { get; set; }
        public string ResultId { get; set; }
        public string Name { get; set; }
        public string StepType { get; set; }
        public DateTime? StartedAt { get; set; }
        public Status Status { get; set; }
        public string DataModel { get; set; }
        public StepData Data { get; set; }
    }

    /// <summary>
    /// An error with the errors of the single items under it.
    /// </summary>
    public class ErrorEntry
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public List<ErrorEntry> InnerErrors { get; set; }
    }

    public class TestMonitorCreateTestResultsRequest : GenericMessage
    {
        public TestMonitorCreateTestResultsRequest(List<ResultCreateRequest> results)
        {
            Results = results;
        }

        public List<ResultCreateRequest> Results { get; }
    }

    public class TestMonitorCreateTestResultsResponse : GenericMessage
    {
        public List<TestResult> Results { get; set; }
        public ErrorEntry Errors { get; set; }
    }

    public class TestMonitorUpdateTestResultsRequest : GenericMessage
    {
        /// <param name="replaceKeywords">true replaces the stored keywords; false adds to them.</param>
        /// <param name="replaceFileIds">true replaces the stored file IDs; false adds to them.</param>
        public TestMonitorUpdateTestResultsRequest(List<ResultUpdateRequest> results, bool replaceKeywords, bool replaceFileIds)
        {
            Results = results;
            ReplaceKeywords = replaceKeywords;
            ReplaceFileIds = replaceFileIds;
        }

        public List<ResultUpdateRequest> Results { get; }
        public bool ReplaceKeywords { get; }
        public bool ReplaceFileIds { get; }
    }

    public class TestMonitorUpdateTestResultsResponse : GenericMessage
    {
    }

    public class TestMonitorCreateTestStepsRequest : GenericMessage
    {
        public TestMonitorCreateTestStepsRequest(List<StepCreateRequest> steps)
        {
            Steps = steps;
        }

        public List<StepCreateRequest> Steps { get; }
    }

    public class TestMonitorCreateTestStepsResponse : GenericMessage
    {
        public ErrorEntry Errors { get; set; }
    }

    public class TestMonitorUpdateTestStepsRequest : GenericMessage
    {
        public TestMonitorUpdateTestStepsRequest(List<StepUpdateRequest> steps)
        {
            Steps = steps;
        }

        public List<StepUpdateRequest> Steps { get; }
    }

    public class TestMonitorUpdateTestStepsResponse : GenericMessage
    {
        public ErrorEntry Errors { get; set; }
    }

    public static class SkylineMessageLibraryTestMonitorMessagesMessageExtensions
    {
        public static TestMonitorCreateTestResultsResponse ToTestMonitorCreateTestResultsResponse(this GenericMessage message) => message as TestMonitorCreateTestResultsResponse;

        public static TestMonitorUpdateTestResultsResponse ToTestMonitorUpdateTestResultsResponse(this GenericMessage message) => message as TestMonitorUpdateTestResultsResponse;

        public static TestMonitorCreateTestStepsResponse ToTestMonitorCreateTestStepsResponse(this GenericMessage message) => message as TestMonitorCreateTestStepsResponse;

        public static TestMonitorUpdateTestStepsResponse ToTestMonitorUpdateTestStepsResponse(this GenericMessage message) => message as TestMonitorUpdateTestStepsResponse;
    }
}
