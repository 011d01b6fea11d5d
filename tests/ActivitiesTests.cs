/*
 * Runs SelectItemComboBox and WaitWhileUIElement as script steps against a fresh desktop file per
 * test, then checks the step's error, the item marked selected in the file and the recorder's
 * counts and times. Some tests change the file from a background task mid-step, to show that
 * searches and waits keep polling. RunStep's last argument is the option: for selection, 0 by
 * value, 1 by index, 2 and 3 by value or index.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Activities.Desktop;
using Activities.Desktop.Core;
using Example;
using VALVINOR.Engine.Profiling.Helpers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The activities run as script steps, as the example runs them, on a desktop file of the test's own.
    /// </summary>
    public class ActivitiesTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own file; test
        /// parallelization is off, so the STUB_DESKTOP variable is never shared between tests.
        /// </summary>
        private readonly DesktopFile _desktop = new DesktopFile();
        private readonly ScriptRunner _runner = new ScriptRunner("Tests", "tests/ActivitiesTests.cs", new ProfilingRecorder());

        public void Dispose() => _desktop.Dispose();

        /// <summary>
        /// Finds the combo box through the desktop provider, for tests that pass an element instead
        /// of an XPath.
        /// </summary>
        private UIElement ComboBox() => (UIElement)new WindowsDesktopProvider().GetElementByXPathAsync(DesktopFile.ComboBoxXPath).Result;

        [Fact]
        public void SelectsByIndexAfterTheElementAppearsWithinSearchTimeout()
        {
            // The combo box is gone when the step starts and returns after 300 ms, so the step
            // succeeds only by searching on within its 3-second SearchTimeout.
            var root = _desktop.Read();
            var comboBox = root.Descendants("ComboBox").Single();
            comboBox.Remove();
            _desktop.Write(root);
            var appear = _desktop.ChangeLater(300, r => r.Element("Window").Add(comboBox));

            var error = _runner.RunStep("1", new SelectItemComboBox { XPath = DesktopFile.ComboBoxXPath, ItemIndex = 2, SearchTimeout = 3 }, 0);

            // Waiting ensures the change is written before the file is read or deleted.
            appear.Wait();
            Assert.Null(error);
            // Index 2 of Apple, Banana, Cherry is Cherry; a single call count shows the retries
            // made one step run.
            Assert.Equal("Cherry", _desktop.SelectedItem());
            Assert.Equal(1, _runner.Recorder.Records.Single().CallCount);
        }

        [Fact]
        public void SelectsByIndexInTheElementGiven()
        {
            Assert.Null(_runner.RunStep("1", new SelectItemComboBox { Element = ComboBox(), ItemIndex = 1 }, 1));
            Assert.Equal("Banana", _desktop.SelectedItem());
        }

        [Fact]
        public void SelectsByNameFoundByXPathAndClearsTheOtherItems()
        {
            // Apple is selected first; SelectedItem uses SingleOrDefault, which throws if two
            // items are selected, so the check below proves Apple was cleared.
            _runner.RunStep("1", new SelectItemComboBox { XPath = DesktopFile.ComboBoxXPath, ItemIndex = 0 }, 0);

            Assert.Null(_runner.RunStep("2", new SelectItemComboBox { XPath = DesktopFile.ComboBoxXPath, ItemName = "Banana" }, 2));
            Assert.Equal("Banana", _desktop.SelectedItem());
        }

        [Fact]
        public void SelectsByNameInTheElementGivenWhateverItemIndexSays()
        {
            // With a name given under option 3, the index of -1 goes unchecked.
            Assert.Null(_runner.RunStep("1", new SelectItemComboBox { Element = ComboBox(), ItemName = "Cherry", ItemIndex = -1 }, 3));
            Assert.Equal("Cherry", _desktop.SelectedItem());
        }

        [Fact]
        public void NegativeItemIndexIsRefusedWhenSelectingByIndex()
        {
            var error = _runner.RunStep("1", new SelectItemComboBox { Element = ComboBox(), ItemIndex = -1 }, 1);

            Assert.IsType<ArgumentOutOfRangeException>(error);
            Assert.Null(_desktop.SelectedItem());
        }

        [Fact]
        public void MissingElementFailsOnceSearchTimeoutHasPassed()
        {
            var stopwatch = Stopwatch.StartNew();
            // A SearchTimeout of 1 makes the failure come no sooner than 1000 ms; the second step
            // names no element at all.
            var error = _runner.RunStep("1", new SelectItemComboBox { XPath = "//ComboBox[@Name='None']", SearchTimeout = 1 }, 0);

            Assert.Equal(global::Desktop.Core.Properties.Resources.Message_ElementNotFound, error.Message);
            Assert.InRange(stopwatch.ElapsedMilliseconds, 1000, 5000);
            Assert.Equal("Element not found.", _runner.RunStep("2", new SelectItemComboBox { ItemName = "Apple" }, 3).Message);
        }

        [Fact]
        public void MissingItemIsReportedAsNotSelected()
        {
            // Mango is not in the list, and index 3 is past the last item, 2.
            var error = _runner.RunStep("1", new SelectItemComboBox { XPath = DesktopFile.ComboBoxXPath, ItemName = "Mango" }, 2);

            Assert.Equal("Item not selected", error.Message);
            Assert.Equal("Item not selected", _runner.RunStep("2", new SelectItemComboBox { Element = ComboBox(), ItemIndex = 3 }, 1).Message);
        }

        [Fact]
        public void RepresentationsAndRuntimerFollowTheOption()
        {
            // Only the Citrix kind with option 1 gives a remote runtimer; option 0, and option 3
            // under the default kind, give null.
            var activity = new SelectItemComboBox { RuntimerKind = RuntimerKind.Citrix };

            Assert.Equal(
                new[] { "Select Item by Value", "Select Item by Index", "Select Item by Value or Index", "Select Item by Value or Index" },
                new[] { 0, 1, 2, 3 }.Select(o => activity.GetRepresentation(o)));
            Assert.Throws<NotImplementedException>(() => activity.GetRepresentation(4));
            Assert.Null(activity.GetRemoteRuntimer(0));
            Assert.IsType<CitrixRuntimer>(activity.GetRemoteRuntimer(1));
            Assert.Null(new SelectItemComboBox().GetRemoteRuntimer(3));
        }

        [Fact]
        public void WaitReturnsOnceTheElementAppears()
        {
            // The button appears after 300 ms; a total of 250 to 4000 ms shows the wait ended on
            // that change, well before its timeout.
            var appear = _desktop.ChangeLater(300, r => r.Element("Window").Add(new XElement("Button", new XAttribute("Name", "OK"))));

            var error = _runner.RunStep("1", new WaitWhileUIElement { XPath = "//Button[@Name='OK']", Timeout = 5 }, 0);

            appear.Wait();
            Assert.Null(error);
            Assert.InRange(_runner.Recorder.Records.Single().TotalMilliseconds, 250, 4000);
        }

        [Fact]
        public void WaitReturnsOnceTheElementIsGone()
        {
            var disappear = _desktop.ChangeLater(300, r => r.Element("Window").Remove());

            var error = _runner.RunStep("1", new WaitWhileUIElement { XPath = "//Window[@Name='Order']", Timeout = 5 }, 1);

            disappear.Wait();
            Assert.Null(error);
            Assert.InRange(_runner.Recorder.Records.Single().TotalMilliseconds, 250, 4000);
        }

        [Fact]
        public void WaitFailsWhenTimeoutPassesFirst()
        {
            // The combo box never leaves, so option 1 times out after 1 second.
            var error = _runner.RunStep("1", new WaitWhileUIElement { XPath = DesktopFile.ComboBoxXPath, Timeout = 1 }, 1);

            Assert.Equal("An element could not be located using the selector data", error.Message);
            Assert.Equal(new[] { "Waits for the element to appear", "Waits for the element to disappear from tree" },
                new[] { 0, 1 }.Select(o => new WaitWhileUIElement().GetRepresentation(o)));
        }
    }
}
