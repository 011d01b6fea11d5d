using BR.Core;
using System;
using System.Threading;
using VisualProvider;

namespace Activities.Desktop
{
    /// <summary>
    /// Base of the desktop activities that search for an element for a limited time
    /// </summary>
    public abstract class DesktopUISearchWithTimeOutBaseActivity : Activity
    {
        /// <summary>
        /// Milliseconds in one second
        /// </summary>
        protected const int DurationOfSecond = 1000;

        /// <summary>
        /// Milliseconds to wait between two searches
        /// </summary>
        private const int SearchInterval = 10;

        /// <summary>
        /// Asks the provider for the element until it is found or timeToSearchElement milliseconds have passed
        /// </summary>
        /// <param name="provider">Provider that searches the element</param>
        /// <param name="xpath">XPath of the element</param>
        /// <param name="timeToSearchElement">Time to search for the element (millisecond)</param>
        /// <returns>The element, or null when nothing is found</returns>
        protected IVisualElement? GetElement(IVisualProviderXPath provider, string xpath, int timeToSearchElement)
        {
            var startTime = DateTime.Now;
            while (true)
            {
                var element = provider.GetElementByXPathAsync(xpath).GetAwaiter().GetResult();
                if (element is not null)
                    return element;

                var timeLeft = timeToSearchElement - (DateTime.Now - startTime).TotalMilliseconds;
                if (timeLeft <= 0)
                    return null;

                Thread.Sleep((int)Math.Ceiling(Math.Min(timeLeft, SearchInterval)));
            }
        }
    }
}
