using System;
using System.IO;
using NationalInstruments.Skyline.MessageBus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NationalInstruments.Skyline.TestMonitorClient.Tests
{
    /// <summary>
    /// A data folder for one test: SKYLINE_DATA_DIR points at it, with the bus configuration and
    /// the minion ID beside it when asked. Disposing shuts the bus down and removes the folder.
    /// </summary>
    sealed class DataFolder : IDisposable
    {
        public const string MinionId = "test-minion";
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public DataFolder(bool configured = true, bool managed = true)
        {
            var dataDirectory = Path.Combine(_root, "Skyline");
            Directory.CreateDirectory(Path.Combine(dataDirectory, "Config"));
            if (configured)
            {
                File.WriteAllText(Path.Combine(dataDirectory, "Config", "skyline_master.json"), "{}");
            }
            if (managed)
            {
                Directory.CreateDirectory(Path.Combine(_root, "salt", "conf"));
                File.WriteAllText(Path.Combine(_root, "salt", "conf", "minion_id"), MinionId + "\n");
            }
            Environment.SetEnvironmentVariable("SKYLINE_DATA_DIR", dataDirectory);
        }

        public string PathOf(string name) => Path.Combine(_root, name);

        public void Dispose()
        {
            SystemControl.Shutdown();
            Environment.SetEnvironmentVariable("SKYLINE_DATA_DIR", null);
            Directory.Delete(_root, true);
        }
    }
}
