/*
 * Uploads local files to the file ingestion service over the message bus and returns an ingestion
 * id for each. UploadFile opens its own MessageService and registers a callback for the
 * file-complete message. It then requests an id with a FileSendRequest, streams the file in
 * fixed-size packets and waits for completion. UploadFiles calls it once per distinct path. Failed
 * publishes and a missing completion come back as null or an empty string, while exceptions from
 * opening or reading the file reach the caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.FileIngestion.FileIngestionMessages;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    public class FileUploader
    {
        /// <summary>
        /// Timeout used both for each synchronous publish and for the wait on the file-complete
        /// message.
        /// </summary>
        private const int WaitTimeMilliseconds = 30 * 1000;
        /// <summary>
        /// 131072 bytes per full packet.
        /// </summary>
        private const int PacketSize = 128 * 1024;
        private const string Module = "FileUploader";

        public Dictionary<string, string> UploadFiles(List<string> paths)
        {
            var newFileIds = new Dictionary<string, string>();
            foreach (var path in paths)
            {
                // A path seen earlier is skipped, so each distinct path is uploaded once. Keys are
                // compared case-sensitively, so paths that differ only in case are uploaded
                // separately.
                if (newFileIds.ContainsKey(path) == false)
                {
                    newFileIds[path] = UploadFile(path);
                }
            }
            return newFileIds;
        }

        public string UploadFile(string path)
        {
            // Disposed after the message service, so no completion message can set it afterwards.
            using (var fileCompleteWait = new AutoResetEvent(false))
            using (var messageService = new MessageService(Module))
            {
                var hasError = false;
                // The callback records whether the file-complete message carried an error and
                // releases the wait further down.
                messageService.RegisterCallback(
                    typeof(FileCompleteRoutedMessage),
                    message =>
                    {
                        hasError = message.HasError;
                        fileCompleteWait.Set();
                    });

                // The metadata names the file by its file name only, without the directory.
                var fileSendRequest = new FileSendRequest(new Dictionary<string, string>
                {
                    {"Name", Path.GetFileName(path)},
                    {"nitmSource", "niteststand"}
                }, true);

                var messageResponse = messageService.PublishSynchronousMessage(fileSendRequest, WaitTimeMilliseconds);
                var fileSendResponse = messageResponse.ToFileSendResponse();
                var fileIngestionId = fileSendResponse.Id;

                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    var buffer = new byte[PacketSize];
                    // Whole packets go first and the remainder goes in a final packet. A
                    // 307200-byte file gives 2 full packets and a final one of 45056 bytes, and a
                    // file of exactly 262144 bytes gives 2 full packets and an empty final one.
                    var numberOfPackets = (int) (fileStream.Length / PacketSize);

                    for (var i = 0; i < numberOfPackets; ++i)
                    {
                        fileStream.Read(buffer, 0, PacketSize);

                        // Packets 0, 10, 20 and so on are published synchronously and their reply
                        // is checked, while the nine packets between them are sent without
                        // waiting. A missing or failed reply abandons the upload with null.
                        if (i % 10 == 0)
                        {
                            var result = messageService.PublishSynchronousMessage(new FilePacketRoutedMessage(fileSendResponse, fileSendResponse.Id, i, false, buffer), WaitTimeMilliseconds);
                            if (result == null || result.HasError)
                            {
                                return null;
                            }
                        }
                        else
                        {
                            messageService.PublishRoutedMessage(new FilePacketRoutedMessage(fileSendResponse, fileSendResponse.Id, i, false, buffer), true);
                        }
                    }

                    // The final packet carries index numberOfPackets with the last flag set, and
                    // its buffer is sized to exactly the remaining bytes.
                    var finalPacketSize = (int) (fileStream.Length % PacketSize);
                    buffer = new byte[finalPacketSize];
                    fileStream.Read(buffer, 0, finalPacketSize);

                    var finalPacketResult = messageService.PublishSynchronousMessage(new FilePacketRoutedMessage(fileSendResponse, fileSendResponse.Id, numberOfPackets, true, buffer), WaitTimeMilliseconds);
                    if (finalPacketResult == null || finalPacketResult.HasError)
                    {
                        // ReportFileUploader treats this empty string like null through its
                        // IsNullOrEmpty check.
                        return string.Empty;
                    }

                    // Waits for the file-complete callback, and either a timeout or an error flag
                    // in that message yields null.
                    var fileCompleteReceived = fileCompleteWait.WaitOne(WaitTimeMilliseconds);
                    if (!fileCompleteReceived || hasError)
                    {
                        return null;
                    }
                }

                // The id comes from the initial send response, not from the completion message.
                return fileIngestionId;
            }
        }
    }
}
