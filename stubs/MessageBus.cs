// Stand-in for the message-bus client library: configuration, connection, message services and
// errors, with an in-process broker that hands each message to the services behind the bus
// (stubs/*Service.cs) and each reply back to the sender.
using System;
using System.Collections.Generic;
using System.IO;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.AmqpApi;
using NationalInstruments.Skyline.MessageBus.Errors;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.MessageBus.Errors
{
    public sealed class ErrorCode
    {
        private ErrorCode(string category, string name, string message)
        {
            Category = category;
            Name = name;
            Message = message;
        }

        public string Category { get; }
        public string Name { get; }
        public string Message { get; }

        public static ErrorCode Register(string category, string name, string message) => new ErrorCode(category, name, message);

        public override string ToString() => Category + "." + Name;
    }

    public static class SkylineErrorCodes
    {
        public static readonly ErrorCode GenericError = ErrorCode.Register("Skyline", "GenericError", "The message bus is not connected.");
        public static readonly ErrorCode EndOfStream = ErrorCode.Register("Skyline", "EndOfStream", "The connection to the message bus ended.");
        public static readonly ErrorCode RequestTimedOut = ErrorCode.Register("Skyline", "RequestTimedOut", "The request got no reply in time.");
        public static readonly ErrorCode ConfigDirectoryNotFound = ErrorCode.Register("Skyline", "ConfigDirectoryNotFound", "The configuration directory does not exist.");
        public static readonly ErrorCode NoSkylineConfigurations = ErrorCode.Register("Skyline", "NoSkylineConfigurations", "The configuration file does not exist.");
        public static readonly ErrorCode DuplicateConfigurationId = ErrorCode.Register("Skyline", "DuplicateConfigurationId", "Two configurations have the same ID.");
        public static readonly ErrorCode MultipleInitializations = ErrorCode.Register("Skyline", "MultipleInitializations", "The message bus is already initialized.");
    }
}

namespace NationalInstruments.Skyline.MessageBus.Interfaces
{
    public class TracePoint
    {
        public TracePoint(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public interface ITraceLogger
    {
        TracePoint MakeTracePoint(string name);
        void Log(TracePoint point, string message);
        void Error(string message);
    }
}

namespace NationalInstruments.Skyline.SkylineUtilities.TraceLogging
{
    /// <summary>
    /// Writes each trace line, tagged with the logger's name, to standard error.
    /// </summary>
    public class TraceLogger : ITraceLogger
    {
        private readonly string _name;

        public TraceLogger(string name)
        {
            _name = name;
        }

        public TracePoint MakeTracePoint(string name) => new TracePoint(name);

        public void Log(TracePoint point, string message) => Console.Error.WriteLine($"[{_name}] {point.Name}: {message}");

        public void Error(string message) => Console.Error.WriteLine($"[{_name}] Error: {message}");
    }
}

namespace NationalInstruments.Skyline.MessageBus
{
    public class Error
    {
        public Error(ErrorCode code, string info = null)
        {
            Code = code;
            Info = info ?? code.Message;
        }

        public ErrorCode Code { get; }
        public string Name => Code.ToString();
        public string Info { get; }
    }

    public interface IHasError
    {
        Error Error { get; }
    }

    /// <summary>
    /// Base of every message on the bus; a message with an error is a failed reply.
    /// </summary>
    public class GenericMessage : IHasError
    {
        public Error Error { get; set; }
        public bool HasError => Error != null;
    }

    public class SkylineException : Exception
    {
        public SkylineException(ErrorCode code) : base(code.Message)
        {
            Code = code;
        }

        public ErrorCode Code { get; }
    }

    public static class SkylinePathConstants
    {
        /// <summary>
        /// SKYLINE_DATA_DIR when set, else a folder under the common application data folder.
        /// </summary>
        public static string ApplicationDataDirectory
        {
            get
            {
                var directory = Environment.GetEnvironmentVariable("SKYLINE_DATA_DIR");
                if (string.IsNullOrEmpty(directory))
                {
                    directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Skyline");
                }
                return directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
        }
    }

    public static class SystemControl
    {
        private static readonly object Lock = new object();

        internal static bool IsInitialized { get; private set; }

        /// <summary>
        /// Reads the configuration <paramref name="configurationId"/>.json in the data folder's
        /// Config folder and starts a fresh set of services behind the bus.
        /// </summary>
        public static void Initialize(string configurationId, bool openConnection)
        {
            lock (Lock)
            {
                if (IsInitialized)
                {
                    throw new SkylineException(SkylineErrorCodes.MultipleInitializations);
                }
                var configDirectory = Path.Combine(SkylinePathConstants.ApplicationDataDirectory, "Config");
                if (!Directory.Exists(configDirectory))
                {
                    throw new SkylineException(SkylineErrorCodes.ConfigDirectoryNotFound);
                }
                if (!File.Exists(Path.Combine(configDirectory, configurationId + ".json")))
                {
                    throw new SkylineException(SkylineErrorCodes.NoSkylineConfigurations);
                }
                Broker.Start();
                IsInitialized = true;
            }
            if (openConnection)
            {
                AmqpConnectionManager.Instance.OpenConnection(30000);
            }
        }

        public static void Shutdown()
        {
            lock (Lock)
            {
                AmqpConnectionManager.Instance.Close();
                IsInitialized = false;
            }
        }
    }

    public sealed class AmqpConnectionManager
    {
        public static AmqpConnectionManager Instance { get; } = new AmqpConnectionManager();

        internal bool IsOpen { get; private set; }

        public void OpenConnection(int timeoutMilliseconds)
        {
            if (!SystemControl.IsInitialized)
            {
                throw new SkylineException(SkylineErrorCodes.GenericError);
            }
            IsOpen = true;
        }

        internal void Close() => IsOpen = false;
    }

    /// <summary>
    /// A client's endpoint on the bus. Messages go to the services behind the bus as they are
    /// published; replies to PublishRequest and messages routed back to this service reach the
    /// callbacks registered here for their type. Safe to use from several threads.
    /// </summary>
    public class MessageService : IDisposable
    {
        private readonly Dictionary<Type, List<Action<GenericMessage>>> _callbacks = new Dictionary<Type, List<Action<GenericMessage>>>();
        private bool _disposed;

        public MessageService(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }

        public void RegisterCallback(Type messageType, Action<GenericMessage> callback)
        {
            lock (_callbacks)
            {
                if (!_callbacks.TryGetValue(messageType, out var callbacks))
                {
                    _callbacks[messageType] = callbacks = new List<Action<GenericMessage>>();
                }
                callbacks.Add(callback);
            }
        }

        /// <summary>
        /// Returns the service's reply, or null when no reply comes. In process, a reply comes at
        /// once or never, so the timeout is not waited for.
        /// </summary>
        public GenericMessage PublishSynchronousMessage(GenericMessage message, int timeoutMilliseconds = 30000) => Publish(message);

        /// <summary>
        /// Hands the service's reply to the callbacks registered for its type.
        /// </summary>
        public void PublishRequest(GenericMessage message)
        {
            var reply = Publish(message);
            if (reply != null)
            {
                Deliver(reply);
            }
        }

        /// <summary>
        /// Sends a message that expects no reply; nothing is stored on the way, so the flag changes
        /// nothing here.
        /// </summary>
        public void PublishRoutedMessage(GenericMessage message, bool persistent) => Publish(message);

        /// <summary>
        /// Runs the callbacks registered for the message's type; a service calls this to route a
        /// message back to its sender.
        /// </summary>
        public void Deliver(GenericMessage message)
        {
            Action<GenericMessage>[] callbacks;
            lock (_callbacks)
            {
                callbacks = _callbacks.TryGetValue(message.GetType(), out var registered) ? registered.ToArray() : new Action<GenericMessage>[0];
            }
            foreach (var callback in callbacks)
            {
                callback(message);
            }
        }

        private GenericMessage Publish(GenericMessage message)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ServiceName);
            }
            if (!AmqpConnectionManager.Instance.IsOpen)
            {
                throw new SkylineException(SkylineErrorCodes.GenericError);
            }
            return Broker.Dispatch(message, this);
        }

        public void Dispose() => _disposed = true;
    }
}

namespace NationalInstruments.Skyline.MessageBus.AmqpApi
{
    using NationalInstruments.Skyline.FileIngestion.FileIngestionMessages;
    using NationalInstruments.Skyline.SkylineMessageLibrary;
    using NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages;
    using NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages;

    /// <summary>
    /// The in-process exchange: it holds the services behind the bus, made anew by each
    /// SystemControl.Initialize and kept until the next, so that what they store can be read.
    /// </summary>
    public static class Broker
    {
        private static BusService[] _services = new BusService[0];

        public static TestMonitorService TestMonitor { get; private set; }
        public static TagService Tags { get; private set; }
        public static FileIngestionService Files { get; private set; }

        internal static void Start()
        {
            TestMonitor = new TestMonitorService();
            Tags = new TagService();
            Files = new FileIngestionService();
            _services = new BusService[] { TestMonitor, Tags, Files };
        }

        /// <summary>
        /// Gives the message to each service and returns the first reply.
        /// </summary>
        internal static GenericMessage Dispatch(GenericMessage message, MessageService sender)
        {
            foreach (var service in _services)
            {
                var reply = service.Handle(message, sender);
                if (reply != null)
                {
                    return reply;
                }
            }
            return null;
        }
    }
}

namespace NationalInstruments.Skyline.SkylineMessageLibrary
{
    /// <summary>
    /// Base of the in-process services behind the bus.
    /// </summary>
    public abstract class BusService
    {
        private readonly string _name;

        protected BusService(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Answers a published message; returns the reply, or null for none or for a message of a
        /// type the service does not take.
        /// </summary>
        public abstract GenericMessage Handle(GenericMessage message, MessageService sender);

        /// <summary>
        /// Prints one line for a change the service made.
        /// </summary>
        protected void Print(string change) => Console.WriteLine($"[{_name}] {change}");
    }
}
