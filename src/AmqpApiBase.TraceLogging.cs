using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;
using NationalInstruments.Skyline.SkylineUtilities.TraceLogging;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    abstract partial class AmqpApiBase
    {
        /// <summary>
        /// Creates the trace logger that logs under the service's name.
        /// </summary>
        private static ITraceLogger CreateTraceLogger(MessageService service)
        {
            return new TraceLogger(service.ServiceName);
        }
    }
}
