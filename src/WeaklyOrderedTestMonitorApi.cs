using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    /// <summary>
    /// Wraps an ITestMonitor and holds back child steps until their parents have been sent. It
    /// keeps per-step state for its whole lifetime and has no locking.
    /// </summary>
    internal class WeaklyOrderedTestMonitorApi : ITestMonitor
    {
        #region Fields

        private readonly ITestMonitor _testMonitor;
        private bool _disposed;

        // Utility collections for handling the creation of steps out of order
        // We always internally defer creation over update, so we don't ever have to handle the opposite case within this class.
        private readonly HashSet<string> _createdSteps = new HashSet<string>();
        /// <summary>
        /// Maps a parent ID to the children waiting for it. An entry is removed once that parent is
        /// created.
        /// </summary>
        private readonly Dictionary<string, List<StepCreateRequest>> _deferredCreationPool = new Dictionary<string, List<StepCreateRequest>>();
        /// <summary>
        /// IDs of steps that are deferred but not yet created. UpdateTestSteps uses this set to
        /// decide whether to hold an update back.
        /// </summary>
        private readonly HashSet<string> _deferredSteps = new HashSet<string>();
        private readonly Dictionary<string, List<StepUpdateRequest>> _deferredUpdatePool = new Dictionary<string, List<StepUpdateRequest>>();

        #endregion Fields

        #region Constructors

        public WeaklyOrderedTestMonitorApi(ITestMonitor testMonitor)
        {
            if (testMonitor == null)
            {
                throw new ArgumentNullException(nameof(testMonitor));
            }
            _testMonitor = testMonitor;
        }

        #endregion Constructors

        #region Public Methods

        public MessageBus.Error CreateTestResult(ResultCreateRequest request, out string resultId) 
            => _testMonitor.CreateTestResult(request, out resultId);

        public void UpdateTestResult(ResultUpdateRequest request) => _testMonitor.UpdateTestResult(request);

        /// <summary>
        /// Handles proper ordering of steps as though they were internally atomic.
        /// Public calls to step creation require that steps are created before their children.
        /// </summary>
        /// <param name="requests">A list of steps to create.</param>
        public void CreateTestSteps(List<StepCreateRequest> requests)
        {
            var steps = new List<StepCreateRequest>();
            var updates = new List<StepUpdateRequest>();

            foreach (var request in requests)
            {
                // Case where we can directly create the step
                if (string.IsNullOrEmpty(request.ParentId) || _createdSteps.Contains(request.ParentId))
                {
                    steps.Add(request);
                    _createdSteps.Add(request.StepId);
                    // Deferred descendants are added right after this step, so the flattened list
                    // keeps the parent-first order.
                    ResolveOperations(request, out var resolvedCreations, out var resolvedUpdates);

                    // If we had previous operations on this step, add them to our collection
                    steps.AddRange(resolvedCreations);
                    updates.AddRange(resolvedUpdates);
                }
                // Case where we need to defer the step's creation
                else
                {
                    DeferCreation(request);
                }
            }

            // Both calls are always made, even when a list is empty. Creations go first so that
            // released updates follow their steps.
            _testMonitor.CreateTestSteps(steps);
            _testMonitor.UpdateTestSteps(updates);
        }

        /// <summary>
        /// Handles proper ordering of step updates as though they were internally atomic.
        /// Step updates are not guaranteed to recognize a happens after at the moment.
        /// </summary>
        /// <param name="requests">Steps to update.</param>
        public void UpdateTestSteps(List<StepUpdateRequest> requests)
        {
            var updates = new List<StepUpdateRequest>();

            foreach (var request in requests)
            {
                // Only updates for deferred steps are held. Updates for IDs this class has never
                // seen pass straight through.
                if (_deferredSteps.Contains(request.StepId))
                {
                    DeferUpdate(request);
                }
                else
                {
                    updates.Add(request);
                }
            }

            _testMonitor.UpdateTestSteps(updates);
        }

        public void LogError(string errorMessage) => _testMonitor.LogError(errorMessage);

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Registers a step creation request for later dispatching. Used when we want to create a child step before its parent.
        /// </summary>
        /// <param name="request">The step to create later.</param>
        private void DeferCreation(StepCreateRequest request)
        {
            if (!_deferredCreationPool.ContainsKey(request.ParentId))
            {
                _deferredCreationPool[request.ParentId] = new List<StepCreateRequest>();
            }
            _deferredCreationPool[request.ParentId].Add(request);
            _deferredSteps.Add(request.StepId);
        }

        /// <summary>
        /// Registers an update for a step that hasn't been created yet.
        /// </summary>
        /// <param name="request">The update to defer.</param>
        private void DeferUpdate(StepUpdateRequest request)
        {
            if (!_deferredSteps.Contains(request.StepId))
            {
                // Keeps the rule that every held update has a held creation that will later
                // release it.
                throw new ArgumentException($"Cannot defer update of step {request.StepId} without deferring its creation.");
            }

            if (!_deferredUpdatePool.ContainsKey(request.StepId))
            {
                _deferredUpdatePool[request.StepId] = new List<StepUpdateRequest>();
            }

            _deferredUpdatePool[request.StepId].Add(request);
        }

        /// <summary>
        /// Any operations on child steps had to be deferred because they were not the root step, and thus had invalid parents.
        /// Now that the parent has been created, we need to retrieve any deferred operations and publish them to the message bus.
        /// This works through the entire tree until all cached operations have been resolved.
        /// </summary>
        /// <param name="resolvingRequest">The request that was just created.</param>
        /// <param name="resolvedCreations">Any previously cached step creation requests.</param>
        /// <param name="resolvedUpdates">Any previously cached step update requests.</param>
        private void ResolveOperations(StepCreateRequest resolvingRequest, out List<StepCreateRequest> resolvedCreations, out List<StepUpdateRequest> resolvedUpdates)
        {
            resolvedCreations = new List<StepCreateRequest>();
            resolvedUpdates = new List<StepUpdateRequest>();

            // Example: if A was created and B (child of A) and C (child of B) were deferred, this
            // returns [B, C] along with their held updates.
            if (!_deferredCreationPool.TryGetValue(resolvingRequest.StepId, out var deferredChildren))
            {
                return;
            }

            foreach (var request in deferredChildren)
            {
                resolvedCreations.Add(request);
                _createdSteps.Add(request.StepId);
                _deferredSteps.Remove(request.StepId);

                if (_deferredUpdatePool.TryGetValue(request.StepId, out var updates))
                {
                    resolvedUpdates.AddRange(updates);
                    _deferredUpdatePool.Remove(request.StepId);
                }

                // Recursively resolve subsequent requests.
                ResolveOperations(request, out var creations, out var recursedUpdates);
                resolvedCreations.AddRange(creations);
                resolvedUpdates.AddRange(recursedUpdates);
            }

            // Removed after the loop, so recursion on each child only touches that child's own
            // pool entry.
            _deferredCreationPool.Remove(resolvingRequest.StepId);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _testMonitor?.Dispose();
                _disposed = true;
            }
        }
        #endregion Private Methods
    }
}
