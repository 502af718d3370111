/*
 * Checks the per-socket status tags at "<MinionId>.TestMonitor.<socket>.Status" that the Reporter
 * keeps when SetSystemStatusTags is on. The first report creates the socket's tag with the
 * result's properties and keyword and sets the value to RUNNING; the top-level step's status then
 * replaces that value. A new socket count disables this system's tags at or beyond that count and
 * leaves other systems' tags alone. With the option off when a result starts, no tag is created
 * even if the view model later turns it on.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus.AmqpApi;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using Xunit;

namespace NationalInstruments.Skyline.TestMonitorClient.Tests
{
    public class SocketStatusTests
    {
        /// <summary>
        /// For socket "1" this gives "&lt;MinionId&gt;.TestMonitor.1.Status".
        /// </summary>
        private static string Path(string socket) => $"{DataFolder.MinionId}.TestMonitor.{socket}.Status";

        private static string Value(string socket) => Broker.Tags.Values[Path(socket)].Value.String;

        [Fact]
        public void FirstReportCreatesTheSocketsTagAndTheTopLevelStatusBecomesItsValue()
        {
            using (var host = new Host(setSystemStatusTags: true))
            {
                host.Start(socketIndex: 1, socketCount: 2);

                var tag = Broker.Tags.Tags[Path("1")];
                var resultProperties = Broker.TestMonitor.Results[host.Reporter.GetCurrentResultId()].Properties;
                // The collection initializer calls Add, which throws on a key that is already
                // present, so none of these five keys may appear in the result's properties.
                var expected = new Dictionary<string, string>(resultProperties)
                {
                    { "nitmProgramName", "Board Test.seq" },
                    { "nitmOperator", "operator1" },
                    { "nitmSerialNumber", "SN-1" },
                    { "nitmResultId", host.Reporter.GetCurrentResultId() },
                    { "nitmHostname", Environment.MachineName }
                };
                Assert.Equal(expected, tag.Properties);
                Assert.Equal(new[] { "nitmSocketStatus" }, tag.Keywords);
                // Tag values are raw status-type names such as RUNNING, not the localized "En
                // cours".
                Assert.Equal("RUNNING", Value("1"));

                host.Report((Host.Step(1, "Main", "Passed"), 0));
                Assert.Equal("PASSED", Value("1"));
            }
        }

        [Fact]
        public void OnlyThisSystemsTagsAtOrPastTheNewCountAreDisabled()
        {
            using (var host = new Host(setSystemStatusTags: true))
            {
                host.Start(socketIndex: 2, socketCount: 3);
                host.Report((Host.Step(1, "Main", "Passed"), 0));
                // Ends the current result before the next Start, as the Host constructor does
                // before the first one.
                host.Reporter.InitializeForResult();
                host.Start(socketIndex: 1, socketCount: 3);
                host.Reporter.InitializeForResult();
                var otherSystems = "other-system.TestMonitor.2.Status";
                // Copies socket 2's keywords and properties, so this tag differs only in its
                // system prefix.
                Broker.Tags.Tags[otherSystems] = new Tag { Path = otherSystems, Keywords = Broker.Tags.Tags[Path("2")].Keywords, Properties = Broker.Tags.Tags[Path("2")].Properties };
                Broker.Tags.Values[otherSystems] = Broker.Tags.Values[Path("2")];

                // The count falls from 3 to 2: this system's tag 2 becomes Disabled, the other
                // system's copy keeps PASSED, and socket 1 stays RUNNING. Index -1 is expected to
                // land on tag 0, whose properties carry no nitmTestSocketIndex.
                host.Start(socketIndex: -1, socketCount: 2);

                Assert.Equal("Disabled", Value("2"));
                Assert.Equal("PASSED", Broker.Tags.Values[otherSystems].Value.String);
                Assert.Equal("RUNNING", Value("1"));
                Assert.Equal("RUNNING", Value("0"));
                Assert.False(Broker.Tags.Tags[Path("0")].Properties.ContainsKey("nitmTestSocketIndex"));
            }
        }

        [Fact]
        public void WithTheOptionOffAtTheStartNoTagIsCreated()
        {
            using (var host = new Host())
            {
                host.Start();
                // Turning the option on after Start has no effect on the result that is already
                // running.
                new OptionsDialogViewModel().SystemStatusTagsEnabled = true;
                host.Report((Host.Step(1, "Main", "Passed"), 0));

                Assert.Empty(Broker.Tags.Tags);
            }
        }
    }
}
