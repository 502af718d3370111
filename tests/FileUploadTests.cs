/*
 * Tests check which report files reach the in-memory file store and how they are attached to the
 * run's result, depending on the Host options, and that a custom upload sends each distinct path
 * once. Each test writes files into the host's folder and tracks reports the way the plug-in
 * passes them in. It then reads Broker.Files and Broker.TestMonitor afterwards to compare names,
 * bytes and file IDs.
 */
using System;
using System.IO;
using System.Linq;
using NationalInstruments.Skyline.MessageBus.AmqpApi;
using NationalInstruments.TestStand.Interop.API;
using Xunit;

namespace NationalInstruments.Skyline.TestMonitorClient.Tests
{
    public class FileUploadTests
    {
        private const PropertyOptions NoOptions = PropertyOptions.PropOption_NoOptions;

        private static string WriteFile(Host host, string name, int length)
        {
            var bytes = new byte[length];
            // The generator is seeded with the length, so a file of a given size always gets the
            // same bytes; a length of 0 gives an empty file.
            new Random(length).NextBytes(bytes);
            var path = host.Folder.PathOf(name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Tracks a report the way the plug-in does: the report generator among other plug-ins,
        /// the report's path for socket 1, and the run's result ID.
        /// </summary>
        private static void Track(Host host, string reportPath)
        {
            var reportGenerator = new PropertyObject();
            reportGenerator.SetValString("Base.SequenceFileName", NoOptions, "NI_ReportGenerator.seq");
            var socket1 = new PropertyObject();
            socket1.SetValString("Path", NoOptions, reportPath);
            // The empty entry ahead of socket1 makes socket1 the second element, the one socket
            // index 1 passed to TrackReportPath refers to.
            reportGenerator.SetPropertyObject("PluginSpecific.RuntimeVariables.PerSocket", NoOptions, Host.Array("", new PropertyObject(), socket1));
            var otherPlugin = new PropertyObject();
            otherPlugin.SetValString("Base.SequenceFileName", NoOptions, "Other.seq");
            // The report generator comes third, after an entry holding a bare number and one with
            // another sequence file name, so the test passes only if those entries are passed
            // over.
            var plugins = Host.Array("", new PropertyObject("", 1), otherPlugin, reportGenerator);
            var runtimeVariables = new PropertyObject();
            // The run ID is set to the reporter's current result ID, which is what lets the
            // tracked report be attached to that result.
            runtimeVariables.SetValString("CurrentRunId", NoOptions, host.Reporter.GetCurrentResultId());
            host.Reporter.TrackReportPath(plugins, runtimeVariables, 1);
        }

        [Fact]
        public void TrackedReportsAreStoredWholeAndAttachedToTheirResult()
        {
            using (var host = new Host(uploadReportFile: true))
            {
                host.Start();
                // The sizes cover 300 KiB, exactly 262144 bytes (2 × 128 KiB), 10 bytes, 0 bytes
                // and 1000 bytes.
                var paths = new[]
                {
                    WriteFile(host, "large.html", 300 * 1024),
                    WriteFile(host, "multiple.html", 2 * 128 * 1024),
                    WriteFile(host, "small.xml", 10),
                    WriteFile(host, "empty.txt", 0),
                    WriteFile(host, "fifth.html", 1000)
                };
                Track(host, paths[0]);
                // missing.html is tracked but never written, and the expected names come only from
                // paths, so it must be skipped without stopping the files tracked after it.
                Track(host, host.Folder.PathOf("missing.html"));
                foreach (var path in paths.Skip(1))
                {
                    Track(host, path);
                }

                host.Reporter.ProcessResultsFile();

                var files = Broker.Files.Files.Values;
                // Both sides are sorted, so upload order does not matter; exactly the five written
                // files are expected.
                Assert.Equal(paths.Select(Path.GetFileName).OrderBy(n => n), files.Select(f => f.Name).OrderBy(n => n));
                foreach (var file in files)
                {
                    Assert.Equal(File.ReadAllBytes(host.Folder.PathOf(file.Name)), file.Bytes);
                }
                var result = Broker.TestMonitor.Results[host.Reporter.GetCurrentResultId()];
                // The result's file IDs must match the stored files' IDs exactly, no more and no
                // fewer.
                Assert.Equal(files.Select(f => f.Id).OrderBy(id => id), result.FileIds.OrderBy(id => id));
            }
        }

        [Fact]
        public void WithReportDataOffTheReportIsStillStored()
        {
            using (var host = new Host(reportData: false, uploadReportFile: true))
            {
                host.Start();
                var path = WriteFile(host, "report.html", 1000);
                Track(host, path);

                host.Reporter.ProcessResultsFile();

                Assert.Equal(File.ReadAllBytes(path), Assert.Single(Broker.Files.Files.Values).Bytes);
                // With report data off, the report is still stored but no result is created.
                Assert.Empty(Broker.TestMonitor.Results);
            }
        }

        [Fact]
        public void WithUploadReportFileOffNothingIsTrackedOrSent()
        {
            using (var host = new Host())
            {
                host.Start();
                Track(host, WriteFile(host, "report.html", 10));

                // The flag is turned on only after Track, so an empty store shows the report was
                // never recorded while uploading was off, not merely held back at processing.
                GlobalPluginOptions.Instance.ReportFileUploadingFeatureEnabled = true;
                host.Reporter.ProcessResultsFile();

                Assert.Empty(Broker.Files.Files);
            }
        }

        [Fact]
        public void CustomUploadSendsAPathGivenTwiceOnce()
        {
            using (var host = new Host())
            {
                var first = WriteFile(host, "first.bin", 200 * 1024);
                var second = WriteFile(host, "second.bin", 5);

                // first is given twice; two IDs are expected, in the order each path first
                // appears, with only two files stored.
                var fileIds = CustomFileUploadSingleton.Instance.Upload(new[] { first, second, first });

                Assert.Equal(2, fileIds.Length);
                Assert.Equal(File.ReadAllBytes(first), Broker.Files.Files[fileIds[0]].Bytes);
                Assert.Equal(File.ReadAllBytes(second), Broker.Files.Files[fileIds[1]].Bytes);
                Assert.Equal(2, Broker.Files.Files.Count);
            }
        }
    }
}
