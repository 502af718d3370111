using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    /// <summary>
    /// Publishes one string-typed status tag per test socket, keyed by system ID and socket index.
    /// When the status tags option is off at construction, no ingestion client is created and the
    /// tag fields stay null.
    /// </summary>
    internal class SocketStatusManager : IDisposable
    {
        private readonly TagIngestionAmqpApi _tagIngestion;
        private readonly string _socketStatusTagPath;
        private readonly Dictionary<string, string> _socketStatusTagProperties;
        private readonly List<string> _socketStatusTagKeywords;

        private StatusType _currentStatus;
        private bool _disposed;

        /// <summary>
        /// Initializes a new <see cref="SocketStatusManager"/> instance for the provided result and current state.
        /// </summary>
        /// <param name="resultId">The ID of the test result corresponding to the test execution status.</param>
        /// <param name="result">The <see cref="ResultCreateRequest"/> that represents the UUT instance's test outcome.</param>
        /// <param name="hostname">The name of the computer that performed the test</param>
        /// <param name="initialStatus">The initial status of the test socket.</param>
        public SocketStatusManager(string resultId, ResultCreateRequest result, string hostname, StatusType initialStatus = StatusType.RUNNING)
        {
            // Set before the feature check so CurrentStatus reads back correctly even when no tag
            // is ever published.
            _currentStatus = initialStatus;

            // nothing to do if we're set to not use the tag ingestion
            if (GlobalPluginOptions.Instance.SystemStatusTagsFeatureEnabled == false) { return; }

            _tagIngestion = new TagIngestionAmqpApi();

            // A missing index falls back to "0", so all single-threaded runs on one system share
            // the path "<systemId>.TestMonitor.0.Status".
            if (result.Properties == null || !result.Properties.TryGetValue(TestMonitorClientConstants.ResultPropertyTestSocketIndexKey, out string testSocketIndex))
            {
                // No TestSocketIndex is expected to be provided when running in non-multithreaded execution.
                testSocketIndex = TestMonitorClientConstants.SingleThreadedPathSocketIndex;
            }

            // Kept as text here; MarkStaleTagsAsDisabled parses it and skips the disabling step
            // for any tag when it is not an integer.
            var activeTestSocketCount = GetActiveTestSocketCount(result);

            _socketStatusTagPath = BuildSocketStatusTagPath(result.SystemId, testSocketIndex);
            _socketStatusTagProperties = BuildSocketStatusTagProperties(resultId, result, hostname);
            _socketStatusTagKeywords = BuildSocketStatusTagKeywords(result);
            // Runs before this socket's own tag is written, so a leftover tag at this socket's
            // path gets the new status on top of any Disabled value.
            MarkStaleTagsAsDisabled(result.SystemId, activeTestSocketCount);
            // Creates the tag and writes the first value in the same call, so the tag exists as
            // soon as the object is constructed.
            CreateOrUpdateSocketStatusTag(_socketStatusTagPath, _currentStatus, _socketStatusTagProperties, _socketStatusTagKeywords);
        }

        /// <summary>
        /// Represents the current status of the managed socket tag.
        /// Setting this value will publish a value update to the TagIngestion service (if enabled).
        /// </summary>
        public StatusType CurrentStatus
        {
            get { return _currentStatus; }
            set
            {
                _currentStatus = value;
                // The option is read again on every set. If it was off at construction, there is
                // no ingestion client and nothing is published until the next result.
                if (GlobalPluginOptions.Instance.SystemStatusTagsFeatureEnabled && _tagIngestion != null)
                {
                    CreateOrUpdateSocketStatusTag(_socketStatusTagPath,
                        _currentStatus,
                        _socketStatusTagProperties,
                        _socketStatusTagKeywords);
                }
            }
        }

        /// <summary>
        /// Defaults to "1" when the property is absent, so with one socket every tag whose index is
        /// 1 or higher is disabled.
        /// </summary>
        private string GetActiveTestSocketCount(ResultCreateRequest result)
        {
            string activeSocketCount;
            if (result?.Properties != null && result.Properties.TryGetValue(TestMonitorClientConstants.ResultPropertySocketCount, out activeSocketCount))
            {
                // Return the numeric value found.
                // 'activeSocketCount' is parsed and checked for validity in later steps.
                return activeSocketCount;
            }
            return TestMonitorClientConstants.SingleThreadedSocketCount;
        }

        private Dictionary<string, string> BuildSocketStatusTagProperties(string resultId, ResultCreateRequest result, string hostname)
        {
            // Copies the result properties so that the status-only keys added below never change
            // the caller's dictionary.
            var tagProperties = result.Properties != null
                ? new Dictionary<string, string>(result.Properties)
                : new Dictionary<string, string>();

            tagProperties[TestMonitorClientConstants.StatusTagPropertyProgramNameKey] = result.ProgramName;
            tagProperties[TestMonitorClientConstants.ResultPropertyOperatorKey] = result.Operator;
            tagProperties[TestMonitorClientConstants.ResultPropertySerialNumberKey] = result.SerialNumber;
            // An empty result ID is left out rather than written, so a key already present in the
            // copied properties keeps its value.
            if (!string.IsNullOrEmpty(resultId))
            {
                tagProperties[TestMonitorClientConstants.StatusTagPropertyResultIdKey] = resultId;
            }
            tagProperties[TestMonitorClientConstants.StatusTagPropertyHostnameKey] = hostname;

            return tagProperties;
        }

        /// <summary>
        /// Adds the marker keyword that MarkStaleTagsAsDisabled searches for, so every tag created
        /// here can be found later.
        /// </summary>
        private List<string> BuildSocketStatusTagKeywords(ResultCreateRequest result)
        {
            var tagKeywords = result.Keywords != null
                ? new List<string>(result.Keywords)
                : new List<string>();

            tagKeywords.Add(TestMonitorClientConstants.StatusTagKeywordIdentifier);

            return tagKeywords;
        }

        /// <summary>
        /// Example: system "abc" with socket "2" gives "abc.TestMonitor.2.Status".
        /// </summary>
        private string BuildSocketStatusTagPath(string systemId, string testSocketIndex)
        {
            return systemId
                + TestMonitorClientConstants.StatusTagPathSeparator
                + TestMonitorClientConstants.StatusTagPathTestMonitorIdentifier
                + TestMonitorClientConstants.StatusTagPathSeparator
                + testSocketIndex
                + TestMonitorClientConstants.StatusTagPathSeparator
                + TestMonitorClientConstants.StatusTagPathStatusIdentifier;
        }

        /// <summary>
        /// Marks any stale tags of the system as disabled by searching for the Socket Status tag and all nitmTestSocketIndex fields greater than or equal to nitmTestSocketCount
        /// </summary>
        /// <param name="systemId">The system whose tags may be disabled.</param>
        /// <param name="activeTestSocketsPropertyValue">The number of active test sockets, as text.</param>
        private void MarkStaleTagsAsDisabled(string systemId, string activeTestSocketsPropertyValue)
        {
            // The query filters only by keyword, so tags from every system that has the marker are
            // returned; only those at this system's path for their index are disabled.
            var staleTags = _tagIngestion.QueryTagsSynchronous(null, null, new List<string> { TestMonitorClientConstants.StatusTagKeywordIdentifier }, 0, 0, false);
            if (staleTags == null)
            {
                // If we don't have any tags, there is nothing to do.
                return;
            }

            var disabledUpdates = new List<Update>();
            foreach (var tag in staleTags)
            {
                string testSocketIndex;
                // If we don't have a test socket index property, then assume its 0
                if (tag.Properties == null || !tag.Properties.TryGetValue(TestMonitorClientConstants.ResultPropertyTestSocketIndexKey, out testSocketIndex))
                {
                    testSocketIndex = TestMonitorClientConstants.SingleThreadedPathSocketIndex;
                }

                int testSocketIndexInt;
                // A tag of this system is disabled only when both values parse and its index is at
                // or above the count. With a count of 2, index 2 is disabled and indexes 0 and 1
                // are left alone.
                if (tag.Path == BuildSocketStatusTagPath(systemId, testSocketIndex) &&
                    int.TryParse(activeTestSocketsPropertyValue, out int activeTestSocketsInt) &&
                    int.TryParse(testSocketIndex, out testSocketIndexInt) &&
                    testSocketIndexInt >= activeTestSocketsInt)
                {
                    disabledUpdates.Add(new Update
                    {
                        Path = tag.Path,
                        Updates = new List<TimestampedValue>
                        {
                            new TimestampedValue
                            {
                                Timestamp = DateTime.UtcNow,
                                Value = new TypedValue
                                {
                                    String = TestMonitorClientConstants.DisabledSocketStatus,
                                },
                            },
                        },
                    });
                }
            }
            // Sent as a single batch, which can be an empty list when no tag qualifies.
            _tagIngestion.UpdateTags(disabledUpdates);
        }

        private void CreateOrUpdateSocketStatusTag(string path, StatusType newStatus, Dictionary<string, string> tagProperties, List<string> tagKeywords)
        {
            tagProperties = tagProperties ?? new Dictionary<string, string>();
            tagKeywords = tagKeywords ?? new List<string>();

            // Create the Socket Status tag. It will retain all metadata of interest to the results that it will produce,
            // making it easy to relate during later analysis.
            Tag socketStatusTag = new Tag
            {
                CollectAggregates = true,
                Properties = tagProperties,
                Keywords = tagKeywords,
                Path = path,
                Type = DataType.String,
                RetentionType = RetentionType.Grooming,
            };
            // CreateTag is called on every status change as well, so the tag's properties and
            // keywords are pushed again each time.
            _tagIngestion.CreateTag(socketStatusTag);

            // Writing the status.
            var tagUpdate = new Update
            {
                Path = path,
                Updates = new List<TimestampedValue>
                {
                    new TimestampedValue
                    {
                        Timestamp = DateTime.UtcNow,
                        Value = new TypedValue
                        {
                            String = newStatus.ToString(),
                        },
                    },
                },
            };
            _tagIngestion.UpdateTags(new List<Update> { tagUpdate });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_tagIngestion", Justification = "CA bug, it is being disposed")]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                // The ingestion client is null when the feature was off at construction.
                _tagIngestion?.Dispose();
                _disposed = true;
            }
        }
    }
}
