// Stand-in for the maker's Activities.Desktop.Core (UI Automation, SAP GUI and Java access bridge
// providers, which don't exist here). The desktop is one XML file named by the environment
// variable STUB_DESKTOP: each XML element is a UI element, its name the control type and its
// attributes its properties (Name, AutomationId, ProcessId, X, Y, Width, Height, IsSelected).
// Every search reads the file as it is at that moment. Only the members that the parts call are here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using BR.Remote;
using BR.XPath;
using VisualProvider;

namespace Activities.Desktop.Core
{
    /// <summary>
    /// A UI element, with the XPath that finds it again; its bounds are X, Y, Width and Height.
    /// </summary>
    public abstract class UIElement : IVisualElement, IVisualElementBounds
    {
        public string XPath { get; set; }

        public virtual string GetProperty(string name) => null;

        public Rectangle? GetRectangle()
        {
            if (int.TryParse(GetProperty("X"), out var x) && int.TryParse(GetProperty("Y"), out var y) &&
                int.TryParse(GetProperty("Width"), out var width) && int.TryParse(GetProperty("Height"), out var height))
            {
                return new Rectangle(x, y, width, height);
            }

            return null;
        }

        /// <summary>
        /// Nothing is drawn here.
        /// </summary>
        public void Highlight(TimeSpan duration)
        {
        }
    }

    /// <summary>
    /// An element of the desktop file.
    /// </summary>
    public class DesktopUIElementUIA3 : UIElement, IDisposable
    {
        private readonly XmlElement _element;

        public DesktopUIElementUIA3(XmlElement element)
        {
            _element = element;
            XPath = PathOf(element);
        }

        public override string GetProperty(string name) => name == "ControlType" ? _element.Name : _element.GetAttribute(name);

        /// <summary>
        /// Selects the ListItem child at the index; false when there is none.
        /// </summary>
        public bool SelectItemInElement(int index) => Select(items => items.Skip(index).FirstOrDefault());

        /// <summary>
        /// Selects the ListItem child of that name; false when there is none.
        /// </summary>
        public bool SelectItemInElement(string name) => Select(items => items.FirstOrDefault(i => i.GetAttribute("Name") == name));

        public void Dispose()
        {
        }

        /// <summary>
        /// Marks the picked item of the element as it is in the file now, clears the flag on its
        /// siblings and saves the file.
        /// </summary>
        private bool Select(Func<IEnumerable<XmlElement>, XmlElement> pick)
        {
            var path = new Uri(_element.OwnerDocument.BaseURI).LocalPath;
            var document = new XmlDocument();
            document.Load(path);
            var items = document.SelectSingleNode(XPath)?.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "ListItem").ToList();
            var item = items == null ? null : pick(items);
            if (item == null)
            {
                return false;
            }

            items.ForEach(sibling => sibling.RemoveAttribute("IsSelected"));
            item.SetAttribute("IsSelected", "True");
            document.Save(path);
            return true;
        }

        private static string PathOf(XmlElement element)
        {
            var steps = new List<string>();
            for (var node = element; node != null; node = node.ParentNode as XmlElement)
            {
                var position = 1 + node.SelectNodes("preceding-sibling::" + node.Name).Count;
                steps.Insert(0, $"{node.Name}[{position}]");
            }

            return "/" + string.Join("/", steps);
        }
    }

    /// <summary>
    /// The desktop of the file that STUB_DESKTOP names.
    /// </summary>
    public class WindowsDesktopProvider : IVisualProviderXPath, IVisualProviderHighlightEvents
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(100);

        public event EventHandler<IVisualElement> ElementHighlighted;

        public event EventHandler HighlightStopped;

        public bool IgnoreSelection { get; set; }

        public Task<IVisualElement> GetElementByXPathAsync(string xpath) =>
            Task.FromResult<IVisualElement>(GetElementsByXPath(xpath).FirstOrDefault());

        public Task<IEnumerable<IVisualElement>> GetElementsByXPathAsync(string xpath) =>
            Task.FromResult<IEnumerable<IVisualElement>>(GetElementsByXPath(xpath).ToList());

        /// <summary>
        /// Waits until the root element has a pointer (PointerX, PointerY) over an element, and
        /// takes the innermost element under it; null once cancelled.
        /// </summary>
        public async Task<IVisualElement> SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var root = LoadDesktop().DocumentElement;
                if (!IgnoreSelection &&
                    int.TryParse(root.GetAttribute("PointerX"), out var x) &&
                    int.TryParse(root.GetAttribute("PointerY"), out var y))
                {
                    var element = root.SelectNodes("descendant::*").OfType<XmlElement>()
                        .Select(e => new DesktopUIElementUIA3(e))
                        .LastOrDefault(e => e.GetRectangle()?.Contains(x, y) ?? false);
                    if (element != null)
                    {
                        ElementHighlighted?.Invoke(this, element);
                        HighlightStopped?.Invoke(this, EventArgs.Empty);
                        return element;
                    }
                }

                try
                {
                    await Task.Delay(PollInterval, cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }

            return null;
        }

        public XPathSettings ConvertElementDataToXPath(IVisualElement element) =>
            new XPathSettings { XPath = ((UIElement)element).XPath };

        private static IEnumerable<DesktopUIElementUIA3> GetElementsByXPath(string xpath) =>
            LoadDesktop().SelectNodes(xpath).OfType<XmlElement>().Select(e => new DesktopUIElementUIA3(e));

        private static XmlDocument LoadDesktop()
        {
            var path = Environment.GetEnvironmentVariable("STUB_DESKTOP")
                ?? throw new InvalidOperationException("STUB_DESKTOP names no desktop file.");
            var document = new XmlDocument();
            document.Load(path);
            return document;
        }
    }

    public enum RuntimerKind
    {
        Local,
        Citrix,
    }

    /// <summary>
    /// An activity that can run in the user's Citrix session.
    /// </summary>
    public interface ICitrixRuntimerActivity
    {
    }

    /// <summary>
    /// Runs an activity in the user's Citrix session, through the remote executor there.
    /// </summary>
    public sealed class CitrixRuntimer : IRemoteRuntimer
    {
    }

    public static class CitrixRuntimerActivityExtensions
    {
        public static IRemoteRuntimer GetCitrixRuntimer(this ICitrixRuntimerActivity activity) => new CitrixRuntimer();
    }

    /// <summary>
    /// Turns a chosen element of the Windows provider into the XPath of a property.
    /// </summary>
    public sealed class WindowsVisualProviderConverter
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class VisualProviderConverterAttribute : Attribute
    {
        public VisualProviderConverterAttribute(Type converterType) { }
    }
}

namespace Activities.Desktop.Core.Sap
{
    /// <summary>
    /// SAP GUI doesn't exist here: this searches the same desktop file.
    /// </summary>
    public sealed class SapGuiProvider : WindowsDesktopProvider
    {
    }
}

namespace Activities.Desktop.Core.Java
{
    /// <summary>
    /// Java's access bridge doesn't exist here: this searches the same desktop file.
    /// </summary>
    public sealed class JavaProvider : WindowsDesktopProvider
    {
    }
}
