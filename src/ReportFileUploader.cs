/*
 * Uploads TestStand report files and, when data reporting is enabled, attaches each returned file
 * id to its test result. One constructor takes a single file path with its result id, the other a
 * collection of tracked reports. Report picks between them by whether the collection is null and
 * runs each upload through Upload and AddFileIdToResult.
 */
using System.Collections.Generic;
using System.IO;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    class ReportFileUploader : FileUploader
    {
        private readonly string _filePath;
        private readonly string _resultId;
        private readonly IEnumerable<TrackedReport> _reports;

        public ReportFileUploader(string filePath, string resultId)
        {
            _filePath = filePath;
            _resultId = resultId;
        }

        public ReportFileUploader(IEnumerable<TrackedReport> reports)
        {
            _reports = reports;
        }

        public void Report()
        {
            if (_reports == null)
            {
                // A missing file or directory yields null, and a null or empty id from a failed
                // upload is not attached.
                var fileId = Upload(_filePath);
                if (GlobalPluginOptions.Instance.DataReportingFeatureEnabled && !string.IsNullOrEmpty(fileId))
                {
                    AddFileIdToResult(_resultId, fileId);
                }
            }
            else
            {
                foreach (var report in _reports)
                {
                    var fileId = Upload(report.ReportFilepath);
                    if (GlobalPluginOptions.Instance.DataReportingFeatureEnabled && !string.IsNullOrEmpty(fileId))
                    {
                        AddFileIdToResult(report.ResultId, fileId);
                    }
                }
            }
        }

        /// <summary>
        /// Only FileNotFoundException and DirectoryNotFoundException become null. Other exceptions
        /// from the stream or the message bus reach the caller of Report.
        /// </summary>
        private string Upload(string path)
        {
            try
            {
                return UploadFile(path);
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens a short-lived service and publishes one update request naming the result and the
        /// single file id, then disposes the service as soon as PublishRequest returns.
        /// </summary>
        public void AddFileIdToResult(string resultId, string fileId)
        {
            using (var messageService = new MessageService("FileIdAttacher"))
            {
                var resultUpdateRequest = new ResultUpdateRequest
                {
                    Id = resultId,
                    FileIds = new List<string> {fileId}
                };

                var request = new TestMonitorUpdateTestResultsRequest(new List<ResultUpdateRequest>{resultUpdateRequest}, false, false);
                
                messageService.PublishRequest(request);
            }
        }
    }
}
