using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    /// <summary>
    /// Implemented by both the real client and ordering wrappers such as
    /// WeaklyOrderedTestMonitorApi. Disposing an implementation may also dispose the monitor it
    /// wraps.
    /// </summary>
    internal interface ITestMonitor : IDisposable
    {
        #region Test Monitor API

        /// <summary>
        /// Creates a new test result context. This should be the first method invoked in any Test Monitor transaction.
        /// </summary>
        /// <param name="request">The object that encapsulates information about the test performed.</param>
        /// <param name="resultId">The result ID of the test result.</param>
        /// <returns>An error if it exists.</returns>
        MessageBus.Error CreateTestResult(ResultCreateRequest request, out string resultId);

        /// <summary>
        /// Updates test result metadata including the result execution status and post test 
        /// operator information as well as additional test result properties.
        /// </summary>
        /// <param name="request">The object that encapsulates information about the test performed.</param>
        void UpdateTestResult(ResultUpdateRequest request);

        /// <summary>
        /// Creates steps through the Test Monitor API. Ensures that all requests will have happens before relationships.
        /// </summary>
        /// <param name="requests">The steps to create.</param>
        void CreateTestSteps(List<StepCreateRequest> requests);

        /// <summary>
        /// Updates steps through the test monitor API.
        /// </summary>
        /// <param name="requests">The step updates to perform.</param>
        void UpdateTestSteps(List<StepUpdateRequest> requests);

        /// <summary>
        /// Logs an error, so the monitor can always report back on any problems it encounters.
        /// </summary>
        /// <param name="errorMessage">A message to log.</param>
        void LogError(string errorMessage);

        #endregion  Test Monitor API
    }
}
