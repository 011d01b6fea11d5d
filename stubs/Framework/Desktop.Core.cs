// Stand-in for the maker's Desktop.Core framework: its strings, and the remote element that carries
// a UI element across the channel as the XPath that finds it again.
// Only the members that the parts call are here.
using Activities.Desktop.Core;
using VisualProvider;

namespace Desktop.Core
{
    /// <summary>
    /// A UI element on the other side of the channel.
    /// </summary>
    public class RemoteElement : UIElement
    {
        /// <summary>
        /// Searches the desktop for the element; null when it is not there.
        /// </summary>
        public UIElement ToUiElement() =>
            (UIElement)new WindowsDesktopProvider().GetElementByXPathAsync(XPath).GetAwaiter().GetResult();
    }

    public static class RemoteElementExtensions
    {
        public static RemoteElement ToRemoteElement(this IVisualElement element) =>
            new RemoteElement { XPath = ((UIElement)element).XPath };
    }
}

namespace Desktop.Core.Properties
{
    /// <summary>
    /// The framework's strings that the activities use.
    /// </summary>
    public static class Resources
    {
        public static string XPathSearchBaseActivity_XPath_ScreenName => "XPath";
        public static string XPathSearchBaseActivity_XPath_Description => "The XPath that finds the element.";
        public static string XPathSearchBaseActivity_SearchTimeout_ScreenName => "Search Timeout";
        public static string XPathSearchBaseActivity_SearchTimeout_Description => "Seconds to keep searching for the element.";
        public static string XPathSearchBaseActivity_TimeToSearchElement_ScreenName => "Time To Search Element";
        public static string XPathSearchBaseActivity_TimeToSearchElement_Description => "Milliseconds that one search for the element may take.";
        public static string RuntimerKind_ScreenName => "Runtimer Kind";
        public static string RuntimerKind_Description => "Where the activity runs.";
        public static string Message_ElementNotFound => "Element not found.";
    }
}
