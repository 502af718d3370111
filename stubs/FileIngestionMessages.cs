// Stand-in for the bus library's file ingestion messages: a send request opens a file, packets
// carry its bytes, and a completion message tells the sender the file is stored.
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;

namespace NationalInstruments.Skyline.FileIngestion.FileIngestionMessages
{
    public class FileSendRequest : GenericMessage
    {
        /// <param name="properties">The file's properties; "Name" is its file name.</param>
        /// <param name="notifyOnComplete">true sends a FileCompleteRoutedMessage to the sender once the file is stored.</param>
        public FileSendRequest(Dictionary<string, string> properties, bool notifyOnComplete)
        {
            Properties = properties;
            NotifyOnComplete = notifyOnComplete;
        }

        public Dictionary<string, string> Properties { get; }
        public bool NotifyOnComplete { get; }
    }

    public class FileSendResponse : GenericMessage
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// One numbered packet of a file; the last one completes it.
    /// </summary>
    public class FilePacketRoutedMessage : GenericMessage
    {
        public FilePacketRoutedMessage(FileSendResponse sendResponse, string id, int packetNumber, bool isLastPacket, byte[] data)
        {
            SendResponse = sendResponse;
            Id = id;
            PacketNumber = packetNumber;
            IsLastPacket = isLastPacket;
            Data = data;
        }

        public FileSendResponse SendResponse { get; }
        public string Id { get; }
        public int PacketNumber { get; }
        public bool IsLastPacket { get; }
        public byte[] Data { get; }
    }

    public class FileCompleteRoutedMessage : GenericMessage
    {
        public string Id { get; set; }
    }

    public static class FileIngestionFileIngestionMessagesMessageExtensions
    {
        public static FileSendResponse ToFileSendResponse(this GenericMessage message) => message as FileSendResponse;
    }
}
