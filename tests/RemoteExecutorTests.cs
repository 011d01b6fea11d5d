/*
 * Starts the remote executor as a separate program for each test, on that test's desktop file, and
 * sends it serialized requests one line at a time through ExecutorProcess. The tests check
 * activity execution with its conversions of remote elements, secure strings and element lists,
 * element search by a provider named by type, a polled element selection, and the errors malformed
 * requests answer. ActivitySetup and IcaChannelFactory are also called in-process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Xml.Linq;
using Activities.Desktop;
using Activities.Desktop.Core;
using Activities.Desktop.Core.Java;
using Activities.Desktop.Core.Sap;
using BR.Core;
using BR.Remote.Commands;
using BR.Remote.Serialization;
using Desktop.Core;
using RemoteExecutor.Channels;
using RemoteExecutor.Serialization;
using VisualProvider.Remote.Commands;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An activity with the kinds of property that the setups convert.
    /// </summary>
    public class ProbeActivity : Activity
    {
        public SecureString Password { get; set; }

        public List<UIElement> Items { get; set; }

        public DataTable Table { get; set; }

        public string Seen { get; set; }

        public override void Execute(int? optionID)
        {
            // Records the password as plain text and each item's type name, so the response shows
            // what the executor turned them into before running.
            Seen = new NetworkCredential(string.Empty, Password).Password + " " + string.Join(",", Items.Select(i => i.GetType().Name));
        }

        public override string GetRepresentation(int? optionID) => "Probe";
    }

    /// <summary>
    /// The remote executor started as a program and driven over its channel.
    /// </summary>
    public class RemoteExecutorTests : IDisposable
    {
        /// <summary>
        /// The positional path the executor gives back for the combo box, whatever XPath found it.
        /// </summary>
        private const string ComboBoxPath = "/Desktop[1]/Window[1]/ComboBox[1]";
        private readonly DesktopFile _desktop = new DesktopFile();
        private readonly ExecutorProcess _executor;

        public RemoteExecutorTests()
        {
            // Field initializers run before this body, so the desktop file already exists when its
            // path is handed to the executor.
            _executor = new ExecutorProcess(_desktop.Path);
        }

        public void Dispose()
        {
            // The executor is stopped before its desktop file is deleted.
            _executor.Dispose();
            _desktop.Dispose();
        }

        [Fact]
        public void ServesRequestsUntilTheChannelCloses()
        {
            // A bare message is no known request, so it answers Unknown_Request, tagged with the
            // version of the assembly holding IcaChannelFactory; closing the channel then ends the
            // program with exit code 0.
            var response = _executor.Send<RemoteRuntimeResponse>(new RemoteMessageBase());

            Assert.Equal(typeof(IcaChannelFactory).Assembly.GetName().Version, response.Version);
            Assert.Equal("Unknown_Request", response.ExceptionInfo.Message);
            Assert.Equal(0, _executor.Close());
        }

        [Fact]
        public void ChannelOfAnotherUserCannotBeOpened()
        {
            // A channel for the current domain under another user name cannot be opened; Wait
            // wraps the IOException in an AggregateException.
            var open = new IcaChannelFactory(Environment.UserDomainName, Environment.UserName + "-other").OpenStreamAsync();

            var error = Assert.Throws<AggregateException>(() => open.Wait());
            Assert.IsType<IOException>(error.InnerException);
            Assert.Equal("Cannot connect to virtual channel.", error.InnerException.Message);
        }

        [Fact]
        public void ExecutesAnActivityOnTheElementARemoteElementNames()
        {
            // The element goes out as a RemoteElement with the test's XPath and returns as one
            // with the positional path; resent with Mango, the request fails and carries no
            // activity.
            var request = new ExecuteActivityRequest
            {
                Activity = new SelectItemComboBox { Element = new RemoteElement { XPath = DesktopFile.ComboBoxXPath }, ItemName = "Cherry" },
                Option = 3,
            };

            var response = _executor.Send<ExecuteActivityResponse>(request);

            Assert.Null(response.ExceptionInfo);
            Assert.Equal(ComboBoxPath, Assert.IsType<RemoteElement>(((SelectItemComboBox)response.Activity).Element).XPath);
            Assert.Equal("Cherry", _desktop.SelectedItem());
            ((SelectItemComboBox)request.Activity).ItemName = "Mango";
            var failed = _executor.Send<ExecuteActivityResponse>(request);
            Assert.Equal(("Item not selected", null), (failed.ExceptionInfo.Message, failed.Activity));
        }

        [Fact]
        public void ExecuteTurnsSecureStringsAndElementListsBothWays()
        {
            // Each SecueStringToReplace entry fills the named property with a secure string;
            // NoSuchProperty matches nothing and does not fail the request. The RemoteElement in
            // Items runs as a DesktopUIElementUIA3 and returns with Banana's path, the second
            // ListItem.
            var request = new ExecuteActivityRequest
            {
                Activity = new ProbeActivity { Items = new List<UIElement> { new RemoteElement { XPath = "//ListItem[@Name='Banana']" } } },
                SecueStringToReplace = new Dictionary<string, string> { ["Password"] = "s3cret", ["NoSuchProperty"] = "x" },
            };

            var activity = (ProbeActivity)_executor.Send<ExecuteActivityResponse>(request).Activity;

            Assert.Equal("s3cret DesktopUIElementUIA3", activity.Seen);
            Assert.Equal(ComboBoxPath + "/ListItem[2]", Assert.IsType<RemoteElement>(activity.Items.Single()).XPath);
            Assert.Contains("Activity_Not_Found", _executor.Send<RemoteRuntimeResponse>(new ExecuteActivityRequest()).ExceptionInfo.Message);
        }

        [Fact]
        public void OutgoingSetupNamesUnnamedTablesOnly()
        {
            // The converter gives an unnamed DataTable a non-empty name and leaves an existing
            // name as it is.
            var probe = new ProbeActivity { Table = new DataTable() };
            var named = new ProbeActivity { Table = new DataTable("Orders") };
            var setup = new ActivitySetup(new DataTablePropertyConverter());

            setup.Setup(probe);
            setup.Setup(named);

            Assert.False(string.IsNullOrEmpty(probe.Table.TableName));
            Assert.Equal("Orders", named.Table.TableName);
        }

        [Fact]
        public void FindsOneOrAllElementsWithTheNamedProvider()
        {
            // Providers are named by assembly-qualified type name: one element, all three list
            // items in document order, and for a search that finds nothing a null element with no
            // error.
            var one = _executor.Send<FindElementByXPathResponse>(new FindElementByXPathRequest { Provider = typeof(WindowsDesktopProvider).AssemblyQualifiedName, XPath = DesktopFile.ComboBoxXPath });
            var all = _executor.Send<FindElementsByXPathResponse>(new FindElementsByXPathRequest { Provider = typeof(SapGuiProvider).AssemblyQualifiedName, XPath = "//ListItem" });
            var none = _executor.Send<FindElementByXPathResponse>(new FindElementByXPathRequest { Provider = typeof(JavaProvider).AssemblyQualifiedName, XPath = "//Button" });

            Assert.Equal(ComboBoxPath, one.Element.XPath);
            Assert.Equal(new[] { 1, 2, 3 }.Select(i => $"{ComboBoxPath}/ListItem[{i}]"), all.Elements.Select(e => e.XPath));
            Assert.Null(none.Element);
            Assert.Null(none.ExceptionInfo);
        }

        [Fact]
        public void FindRequestsWithoutProviderOrXPathOrWithAnUnknownProviderFail()
        {
            var windows = typeof(WindowsDesktopProvider).AssemblyQualifiedName;

            // A missing provider or XPath answers Unknown_Provider_Or_XPath, an unrecognized
            // provider name Unknown_Provider for find and selector requests alike, and malformed
            // XPath an exception type from System.Xml.XPath.
            Assert.Contains("Unknown_Provider_Or_XPath", _executor.Send<RemoteRuntimeResponse>(new FindElementByXPathRequest { Provider = windows }).ExceptionInfo.Message);
            Assert.Contains("Unknown_Provider_Or_XPath", _executor.Send<RemoteRuntimeResponse>(new FindElementsByXPathRequest { XPath = "//ListItem" }).ExceptionInfo.Message);
            Assert.Equal("Unknown_Provider", _executor.Send<RemoteRuntimeResponse>(new FindElementsByXPathRequest { Provider = "Other", XPath = "//ListItem" }).ExceptionInfo.Message);
            Assert.Equal("Unknown_Provider", _executor.Send<RemoteRuntimeResponse>(new StartElementSelectorRequest { Provider = "Other" }).ExceptionInfo.Message);
            Assert.StartsWith("System.Xml.XPath", _executor.Send<RemoteRuntimeResponse>(new FindElementByXPathRequest { Provider = windows, XPath = "//[" }).ExceptionInfo.Type);
        }

        [Fact]
        public void ElementSelectionIsPolledUntilItEndsAndCanBeCancelled()
        {
            var start = new StartElementSelectorRequest { Provider = typeof(WindowsDesktopProvider).AssemblyQualifiedName };
            // With PointerX removed, the started selection stays incomplete, leaving room to check
            // the errors for pinging before any start and for starting twice.
            var root = _desktop.Read();
            root.Attribute("PointerX").Remove();
            _desktop.Write(root);

            Assert.Equal("Element selector is not active.", _executor.Send<RemoteRuntimeResponse>(new PingElementSelectorRequest()).ExceptionInfo.Message);
            Assert.Null(_executor.Send<RemoteRuntimeResponse>(start).ExceptionInfo);
            Assert.Equal("Element selector is already active.", _executor.Send<RemoteRuntimeResponse>(start).ExceptionInfo.Message);
            Assert.False(_executor.Send<PingElementSelectorResponse>(new PingElementSelectorRequest()).IsCompleted);

            // Point 130,150 lies inside the combo box, 120 to 320 across and 140 to 164 down, so
            // the selection completes with its path.
            root.SetAttributeValue("PointerX", 130);
            _desktop.Write(root);
            Assert.Equal(ComboBoxPath, PingUntilCompleted(false).XPathSettings.XPath);

            root.Attribute("PointerX").Remove();
            _desktop.Write(root);
            // After a completed selection a new start is accepted; pinging with IsCanceled ends it
            // with no XPath settings.
            Assert.Null(_executor.Send<RemoteRuntimeResponse>(start).ExceptionInfo);
            Assert.Null(PingUntilCompleted(true).XPathSettings);
        }

        /// <summary>
        /// Pings up to 50 times 100 ms apart, about five seconds, before giving up.
        /// </summary>
        private PingElementSelectorResponse PingUntilCompleted(bool isCanceled)
        {
            for (var i = 0; i < 50; i++)
            {
                var response = _executor.Send<PingElementSelectorResponse>(new PingElementSelectorRequest { IsCanceled = isCanceled });
                if (response.IsCompleted)
                {
                    return response;
                }

                Thread.Sleep(100);
            }

            throw new TimeoutException("The selection did not end.");
        }
    }
}
