/*
 * Base for message-bus API wrappers. Construction opens the shared AMQP connection, then creates a
 * named MessageService, a trace logger over it and an "Info" trace point. Dispose releases the
 * service. Subclasses use the protected Service, TraceLogger and InfoPoint, and report failures
 * through LogError or LogSingleError.
 */
using System;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    abstract partial class AmqpApiBase : IDisposable
    {
        protected MessageService Service { get; private set; }
        protected ITraceLogger TraceLogger { get; private set; }
        protected TracePoint InfoPoint { get; private set; }
        private bool _disposed;

        protected AmqpApiBase(string serviceName)
        {
            AmqpConnectionManager.Instance.OpenConnection(TestMonitorClientConstants.GlobalDefaultTimeoutMilliseconds);
            Service = new MessageService(serviceName);
            TraceLogger = CreateTraceLogger(Service);
            InfoPoint = TraceLogger.MakeTracePoint("Info");
        }

        public void LogError(string errorMessage)
        {
            TraceLogger.Error(errorMessage);
        }

        protected void LogSingleError(IHasError errorProvider, string operation)
        {
            // For an operation "Upload" whose error has Name "Timeout" and Info "no reply", this
            // logs "An error occurred with the operation Upload. Timeout: no reply".
            LogError($"An error occurred with the operation {operation}. {errorProvider.Error.Name}: {errorProvider.Error.Info}");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops, and a false disposing argument
            // releases nothing.
            if (disposing && !_disposed)
            {
                Service?.Dispose();
                _disposed = true;
            }
        }
    }
}
