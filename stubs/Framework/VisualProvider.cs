// Stand-in for the maker's VisualProvider framework: what a provider of UI elements offers (search by
// XPath, interactive selection, highlight events), and the robot's requests to a provider.
// Only the members that the parts call are here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using BR.Remote.Commands;
using BR.XPath;
using Desktop.Core;

namespace VisualProvider
{
    /// <summary>
    /// One UI element of a provider.
    /// </summary>
    public interface IVisualElement
    {
        /// <summary>
        /// The value of a property by name, such as ControlType, Name or ProcessId.
        /// </summary>
        string GetProperty(string name);

        void Highlight(TimeSpan duration);
    }

    public interface IVisualElementBounds
    {
        Rectangle? GetRectangle();
    }

    public interface IDpiAwareVisualElementBounds
    {
        Rectangle? GetDpiAwareRectangle();
    }

    public class ElementSelectorOptions
    {
    }

    /// <summary>
    /// A provider with an interactive element selection.
    /// </summary>
    public interface IVisualProvider
    {
        /// <summary>
        /// While set, the element under the pointer is not chosen.
        /// </summary>
        bool IgnoreSelection { get; set; }

        /// <summary>
        /// The element the user chooses, or null when the selection is cancelled.
        /// </summary>
        Task<IVisualElement> SelectElementAsync(ElementSelectorOptions options, CancellationToken cancellationToken);

        XPathSettings ConvertElementDataToXPath(IVisualElement element);
    }

    /// <summary>
    /// A provider that finds elements by XPath.
    /// </summary>
    public interface IVisualProviderXPath : IVisualProvider
    {
        /// <summary>
        /// The first element the XPath finds, or null.
        /// </summary>
        Task<IVisualElement> GetElementByXPathAsync(string xpath);

        Task<IEnumerable<IVisualElement>> GetElementsByXPathAsync(string xpath);
    }

    public interface IVisualProviderHighlightEvents
    {
        event EventHandler<IVisualElement> ElementHighlighted;

        event EventHandler HighlightStopped;
    }
}

namespace VisualProvider.Remote.Commands
{
    /// <summary>
    /// A request that names its provider by assembly-qualified type name.
    /// </summary>
    public interface IProviderRequest
    {
        string Provider { get; }
    }

    public class FindElementByXPathRequest : RemoteMessageBase, IProviderRequest
    {
        public string Provider { get; set; }

        public string XPath { get; set; }
    }

    public class FindElementByXPathResponse : RemoteRuntimeResponse
    {
        public RemoteElement Element { get; set; }
    }

    public class FindElementsByXPathRequest : RemoteMessageBase, IProviderRequest
    {
        public string Provider { get; set; }

        public string XPath { get; set; }
    }

    public class FindElementsByXPathResponse : RemoteRuntimeResponse
    {
        public List<RemoteElement> Elements { get; set; } = new List<RemoteElement>();
    }

    public class StartElementSelectorRequest : RemoteMessageBase, IProviderRequest
    {
        public string Provider { get; set; }

        public ElementSelectorOptions Options { get; set; }
    }

    public class PingElementSelectorRequest : RemoteMessageBase
    {
        public bool IsCanceled { get; set; }
    }

    public class PingElementSelectorResponse : RemoteRuntimeResponse
    {
        public XPathSettings XPathSettings { get; set; }

        public bool IsCompleted { get; set; }
    }
}
