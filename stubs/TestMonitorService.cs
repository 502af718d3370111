// Stand-in for the test monitor service behind the bus: it stores results and steps in memory,
// prints a line for each change, and keeps them in Results and Steps for a run or a test to read.
using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Errors;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages
{
    public class TestMonitorService : BusService
    {
        private static readonly ErrorCode ResultNotFound = ErrorCode.Register("TestMonitor", "ResultNotFound", "The result does not exist.");
        private static readonly ErrorCode StepNotFound = ErrorCode.Register("TestMonitor", "StepNotFound", "The step does not exist.");

        public TestMonitorService() : base("test monitor")
        {
        }

        /// <summary>
        /// Results by ID.
        /// </summary>
        public Dictionary<string, TestResult> Results { get; } = new Dictionary<string, TestResult>();

        /// <summary>
        /// Steps in the order they were created.
        /// </summary>
        public List<StepCreateRequest> Steps { get; } = new List<StepCreateRequest>();

        public StepCreateRequest FindStep(string resultId, string stepId) => Steps.Find(s => s.ResultId == resultId && s.StepId == stepId);

        public override GenericMessage Handle(GenericMessage message, MessageService sender)
        {
            lock (Steps)
            {
                switch (message)
                {
                    case TestMonitorCreateTestResultsRequest request:
                        return CreateResults(request.Results);
                    case TestMonitorUpdateTestResultsRequest request:
                        return UpdateResults(request);
                    case TestMonitorCreateTestStepsRequest request:
                        return CreateSteps(request.Steps);
                    case TestMonitorUpdateTestStepsRequest request:
                        return UpdateSteps(request.Steps);
                    default:
                        return null;
                }
            }
        }

        private GenericMessage CreateResults(List<ResultCreateRequest> requests)
        {
            var created = new List<TestResult>();
            foreach (var request in requests)
            {
                var result = new TestResult
                {
                    Id = Guid.NewGuid().ToString(),
                    ProgramName = request.ProgramName,
                    Status = request.Status,
                    SystemId = request.SystemId,
                    Operator = request.Operator,
                    SerialNumber = request.SerialNumber,
                    StartedAt = request.StartedAt,
                    Properties = new Dictionary<string, string>(request.Properties ?? new Dictionary<string, string>()),
                    Keywords = new List<string>(request.Keywords ?? new List<string>()),
                    FileIds = new List<string>(request.FileIds ?? new List<string>())
                };
                Results[result.Id] = result;
                created.Add(result);
                Print($"created result {result.Id}: program {result.ProgramName}, serial number {result.SerialNumber}, operator {result.Operator}, status {result.Status?.StatusType}");
            }
            return new TestMonitorCreateTestResultsResponse { Results = created };
        }

        /// <summary>
        /// Sets the fields an update carries; its file IDs and keywords are added to the stored
        /// ones unless the request replaces them.
        /// </summary>
        private GenericMessage UpdateResults(TestMonitorUpdateTestResultsRequest request)
        {
            var missing = new List<string>();
            foreach (var update in request.Results)
            {
                if (update.Id == null || !Results.TryGetValue(update.Id, out var result))
                {
                    missing.Add(update.Id);
                    continue;
                }
                result.ProgramName = update.ProgramName ?? result.ProgramName;
                result.Status = update.Status ?? result.Status;
                result.SystemId = update.SystemId ?? result.SystemId;
                result.StartedAt = update.StartedAt ?? result.StartedAt;
                result.TotalTimeInSeconds = update.TotalTimeInSeconds ?? result.TotalTimeInSeconds;
                foreach (var property in update.Properties ?? new Dictionary<string, string>())
                {
                    result.Properties[property.Key] = property.Value;
                }
                Merge(result.Keywords, update.Keywords, request.ReplaceKeywords);
                Merge(result.FileIds, update.FileIds, request.ReplaceFileIds);
                Print($"updated result {result.Id}: status {result.Status?.StatusType}, total time {result.TotalTimeInSeconds} s, file IDs [{string.Join(", ", result.FileIds)}]");
            }
            return new TestMonitorUpdateTestResultsResponse
            {
                Error = missing.Count == 0 ? null : new Error(ResultNotFound, "Results not found: " + string.Join(", ", missing))
            };
        }

        /// <summary>
        /// Refuses a step whose result, or whose parent step in that result, does not exist.
        /// </summary>
        private GenericMessage CreateSteps(List<StepCreateRequest> steps)
        {
            var refused = new List<ErrorEntry>();
            foreach (var step in steps)
            {
                if (step.ResultId == null || !Results.ContainsKey(step.ResultId))
                {
                    refused.Add(Refuse(step, $"Result {step.ResultId} does not exist."));
                }
                else if (step.ParentId != null && FindStep(step.ResultId, step.ParentId) == null)
                {
                    refused.Add(Refuse(step, $"Parent step {step.ParentId} does not exist in result {step.ResultId}."));
                }
                else
                {
                    Steps.Add(step);
                    Print($"created step {step.StepId} of result {step.ResultId}: {step.Name}, parent {step.ParentId ?? "none"}, status {step.Status?.StatusType}");
                }
            }
            return new TestMonitorCreateTestStepsResponse { Errors = Errors("CreateStepsFailed", refused) };
        }

        private GenericMessage UpdateSteps(List<StepUpdateRequest> updates)
        {
            var refused = new List<ErrorEntry>();
            foreach (var update in updates)
            {
                var step = FindStep(update.ResultId, update.StepId);
                if (step == null)
                {
                    refused.Add(new ErrorEntry { Name = StepNotFound.ToString(), Message = $"Step {update.StepId} does not exist in result {update.ResultId}." });
                    continue;
                }
                step.Name = update.Name ?? step.Name;
                step.StepType = update.StepType ?? step.StepType;
                step.StartedAt = update.StartedAt ?? step.StartedAt;
                step.Status = update.Status ?? step.Status;
                step.DataModel = update.DataModel ?? step.DataModel;
                step.Data = update.Data ?? step.Data;
                Print($"updated step {step.StepId} of result {step.ResultId}: {step.Name}, status {step.Status?.StatusType}");
            }
            return new TestMonitorUpdateTestStepsResponse { Errors = Errors("UpdateStepsFailed", refused) };
        }

        private ErrorEntry Refuse(StepCreateRequest step, string reason)
        {
            Print($"refused step {step.StepId}: {reason}");
            return new ErrorEntry { Name = $"Step {step.StepId}", Message = reason };
        }

        private static ErrorEntry Errors(string name, List<ErrorEntry> innerErrors)
        {
            return innerErrors.Count == 0 ? null : new ErrorEntry { Name = name, Message = $"{innerErrors.Count} steps failed.", InnerErrors = innerErrors };
        }

        private static void Merge(List<string> stored, List<string> carried, bool replace)
        {
            if (carried == null)
            {
                return;
            }
            if (replace)
            {
                stored.Clear();
            }
            foreach (var item in carried)
            {
                if (!stored.Contains(item))
                {
                    stored.Add(item);
                }
            }
        }
    }
}
