// Stand-in for the file ingestion service behind the bus: it joins each file's packets in order,
// keeps the stored files in Files for a run or a test to read, and prints a line for each.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.SkylineMessageLibrary;

namespace NationalInstruments.Skyline.FileIngestion.FileIngestionMessages
{
    public class StoredFile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public byte[] Bytes { get; set; }
    }

    public class FileIngestionService : BusService
    {
        private static readonly ErrorCode FileNotOpen = ErrorCode.Register("FileIngestion", "FileNotOpen", "No file with this ID is being sent.");
        private static readonly ErrorCode PacketsMissing = ErrorCode.Register("FileIngestion", "PacketsMissing", "Packets of the file are missing.");
        private readonly Dictionary<string, FileSendRequest> _openRequests = new Dictionary<string, FileSendRequest>();
        private readonly Dictionary<string, SortedDictionary<int, byte[]>> _openPackets = new Dictionary<string, SortedDictionary<int, byte[]>>();

        public FileIngestionService() : base("file ingestion")
        {
        }

        /// <summary>
        /// Stored files by ID.
        /// </summary>
        public Dictionary<string, StoredFile> Files { get; } = new Dictionary<string, StoredFile>();

        public override GenericMessage Handle(GenericMessage message, MessageService sender)
        {
            lock (Files)
            {
                switch (message)
                {
                    case FileSendRequest request:
                        var id = Guid.NewGuid().ToString();
                        _openRequests[id] = request;
                        _openPackets[id] = new SortedDictionary<int, byte[]>();
                        return new FileSendResponse { Id = id };
                    case FilePacketRoutedMessage packet:
                        return Receive(packet, sender);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Keeps a copy of the packet's bytes; the last packet completes the file and, when the
        /// sender asked for it, routes a FileCompleteRoutedMessage back to the sender.
        /// </summary>
        private GenericMessage Receive(FilePacketRoutedMessage packet, MessageService sender)
        {
            if (packet.Id == null || !_openPackets.TryGetValue(packet.Id, out var packets))
            {
                return new GenericMessage { Error = new Error(FileNotOpen, $"File {packet.Id} is not being sent.") };
            }
            packets[packet.PacketNumber] = (byte[])packet.Data.Clone();
            if (!packet.IsLastPacket)
            {
                return new GenericMessage();
            }

            var request = _openRequests[packet.Id];
            _openRequests.Remove(packet.Id);
            _openPackets.Remove(packet.Id);
            var complete = new FileCompleteRoutedMessage { Id = packet.Id };
            if (packets.Count != packet.PacketNumber + 1)
            {
                complete.Error = new Error(PacketsMissing, $"File {packet.Id} got {packets.Count} of {packet.PacketNumber + 1} packets.");
                Print($"refused file {packet.Id}: {complete.Error.Info}");
            }
            else
            {
                request.Properties.TryGetValue("Name", out var name);
                var file = new StoredFile { Id = packet.Id, Name = name, Properties = request.Properties, Bytes = packets.Values.SelectMany(bytes => bytes).ToArray() };
                Files[file.Id] = file;
                Print($"stored file {file.Id}: {file.Name}, {file.Bytes.Length} bytes");
            }
            if (request.NotifyOnComplete)
            {
                sender.Deliver(complete);
            }
            return new GenericMessage();
        }
    }
}
