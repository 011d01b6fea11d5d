using BR.Core.Attributes;

namespace Activities.Desktop
{
    /// <summary>
    /// Base of the desktop activities that find their element by XPath
    /// </summary>
    public abstract class DesktopUIXPathSearchBaseActivity : DesktopUISearchWithTimeOutBaseActivity
    {
        /// <summary>
        /// XPath of the UI element
        /// </summary>
        [LocalizableScreenName(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_XPath_ScreenName), typeof(global::Desktop.Core.Properties.Resources))]
        [LocalizableDescription(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_XPath_Description), typeof(global::Desktop.Core.Properties.Resources))]
        public string XPath { get; set; } = string.Empty;

        /// <summary>
        /// Interval of time to search for element (millisecond)
        /// </summary>
        [LocalizableScreenName(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_TimeToSearchElement_ScreenName), typeof(global::Desktop.Core.Properties.Resources))]
        [LocalizableDescription(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_TimeToSearchElement_Description), typeof(global::Desktop.Core.Properties.Resources))]
        public int TimeToSearchElement { get; set; } = 30;
    }
}
