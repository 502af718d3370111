/*
 * Writes test monitor data over the message bus. Creating a result waits for a reply so that the
 * new result ID can be returned. Creating steps, updating steps and updating a result are
 * published without waiting. Replies to those requests come back through callbacks registered in
 * the constructor, which only log errors: the top-level error, or the inner and per-entry errors a
 * response carries.
 */
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.AmqpApi;
using NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    /// <summary>
    /// AmqpApi template class for the SystemLink Test Monitor write services (use for data producers).
    /// </summary>
    internal class TestMonitorAmqpApi : AmqpApiBase, ITestMonitor
    {
        /// <summary>
        /// Binding each response type to its handler routes replies to the requests published later
        /// into logging, since those publishing methods never look at a reply themselves.
        /// </summary>
        public TestMonitorAmqpApi() : base("TestStand Data Reporting Client")
        {
            Service.RegisterCallback(typeof(TestMonitorCreateTestResultsResponse), HandleCreateResultsResponse);
            Service.RegisterCallback(typeof(TestMonitorUpdateTestResultsResponse), HandleUpdateResultsResponse);
            Service.RegisterCallback(typeof(TestMonitorCreateTestStepsResponse), HandleCreateStepsResponse);
            Service.RegisterCallback(typeof(TestMonitorUpdateTestStepsResponse), HandleUpdateStepsResponse);
        }

        public Error CreateTestResult(ResultCreateRequest result, out string resultId)
        {
            // Setting resultId to empty first means that every failure return leaves it empty
            // rather than unassigned.
            resultId = string.Empty;
            TraceLogger.Log(InfoPoint, "Publishing a new test result");

            var request = new TestMonitorCreateTestResultsRequest(new List<ResultCreateRequest>() { result });
            var response = Service.PublishSynchronousMessage(request);
            // A null reply is reported as a timeout error code; an error reply is returned
            // unchanged; a null return means success.
            if (response == null)
            {
                return new Error(SkylineErrorCodes.RequestTimedOut);
            }

            if (response.HasError)
            {
                return response.Error;
            }

            var message = response.ToTestMonitorCreateTestResultsResponse();

            // Only one result was sent, so the first entry of the reply holds its ID.
            resultId = message.Results.First().Id;

            return null;
        }

        public void CreateTestSteps(List<StepCreateRequest> requests)
        {
            TraceLogger.Log(InfoPoint, "Creating new steps");

            var request = new TestMonitorCreateTestStepsRequest(requests);
            Service.PublishRequest(request);
        }

        public void UpdateTestSteps(List<StepUpdateRequest> updates)
        {
            TraceLogger.Log(InfoPoint, "Updating new steps");

            var request = new TestMonitorUpdateTestStepsRequest(updates);
            Service.PublishRequest(request);
        }

        public void UpdateTestResult(ResultUpdateRequest result)
        {
            TraceLogger.Log(InfoPoint, string.Format("Updating an existing result's info. Id: {0}", result.Id));

            var request = new TestMonitorUpdateTestResultsRequest(
                new List<ResultUpdateRequest>() { result },
                false, false);

            Service.PublishRequest(request);
        }

        private void HandleCreateResultsResponse(GenericMessage message)
        {
            // Successful replies need no handling because these callbacks only log failures.
            if (!message.HasError)
            {
                return;
            }

            var response = message.ToTestMonitorCreateTestResultsResponse();

            LogSingleError(response, "Create Results");

            // Inner errors are optional; when present, each is traced with its name and message
            // after the single error has been logged.
            if (response.Errors?.InnerErrors == null)
            {
                return;
            }

            foreach (var innerError in response.Errors.InnerErrors)
            {
                TraceLogger.Error($"Creation error {innerError.Name} occurred. Message: {innerError.Message}");
            }
        }

        private void HandleUpdateResultsResponse(GenericMessage message)
        {
            if (!message.HasError)
            {
                return;
            }

            var response = message.ToTestMonitorUpdateTestResultsResponse();
            LogSingleError(response, "Update Results");
        }

        private void HandleCreateStepsResponse(GenericMessage message)
        {
            // Unlike the result handlers, the step handlers convert the message first and log any
            // Errors entry even when the message has no top-level error.
            var response = message.ToTestMonitorCreateTestStepsResponse();

            if (message.HasError)
            {
                LogSingleError(response, "Create Steps");
            }

            if (response?.Errors != null)
            {
                LogErrorEntry(response.Errors);
            }
        }

        private void HandleUpdateStepsResponse(GenericMessage message)
        {
            var response = message.ToTestMonitorUpdateTestStepsResponse();

            if (message.HasError)
            {
                LogSingleError(response, "Update Steps");
            }

            if (response?.Errors != null)
            {
                LogErrorEntry(response.Errors);
            }
        }

        /// <summary>
        /// Logs the entry name, then each inner error as name and message, stopping after the name
        /// if there is no inner list.
        /// </summary>
        private void LogErrorEntry(ErrorEntry errors)
        {
            this.LogError($"{errors.Name}");

            if (errors.InnerErrors == null)
            {
                return;
            }

            foreach (var error in errors.InnerErrors)
            {
                this.LogError($"{error.Name}: {error.Message}");
            }
        }
    }
}
