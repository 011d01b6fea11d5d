using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A stand-in desktop file of the test's own, named by STUB_DESKTOP while the test runs: a window
    /// holding a combo box of three items, with a pointer over the combo box.
    /// </summary>
    public sealed class DesktopFile : IDisposable
    {
        public const string ComboBoxXPath = "//Window[@Name='Order']/ComboBox[@AutomationId='FruitCombo']";

        public DesktopFile()
        {
            Path = System.IO.Path.GetTempFileName();
            Write(new XElement("Desktop", new XAttribute("PointerX", 130), new XAttribute("PointerY", 150),
                new XElement("Window", new XAttribute("Name", "Order"), Bounds(100, 100, 400, 300),
                    new XElement("ComboBox", new XAttribute("AutomationId", "FruitCombo"), new XAttribute("ProcessId", 4242), Bounds(120, 140, 200, 24),
                        new XElement("ListItem", new XAttribute("Name", "Apple")),
                        new XElement("ListItem", new XAttribute("Name", "Banana")),
                        new XElement("ListItem", new XAttribute("Name", "Cherry"))))));
            Environment.SetEnvironmentVariable("STUB_DESKTOP", Path);
        }

        public string Path { get; }

        public XElement Read() => XElement.Load(Path);

        /// <summary>
        /// Replaces the file at once, so that a reader never sees it half written.
        /// </summary>
        public void Write(XElement root)
        {
            var next = Path + ".next";
            root.Save(next);
            File.Replace(next, Path, null);
        }

        /// <summary>
        /// Changes the file after a delay, while a step runs.
        /// </summary>
        public Task ChangeLater(int milliseconds, Action<XElement> change) => Task.Run(async () =>
        {
            await Task.Delay(milliseconds);
            var root = Read();
            change(root);
            Write(root);
        });

        public string SelectedItem() =>
            (string)Read().Descendants("ListItem").SingleOrDefault(i => (string)i.Attribute("IsSelected") == "True")?.Attribute("Name");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STUB_DESKTOP", null);
            File.Delete(Path);
        }

        private static object[] Bounds(int x, int y, int width, int height) =>
            new object[] { new XAttribute("X", x), new XAttribute("Y", y), new XAttribute("Width", width), new XAttribute("Height", height) };
    }
}
