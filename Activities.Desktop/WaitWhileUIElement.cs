using BR.Core.Attributes;
using System;

namespace Activities.Desktop
{
    /// <summary>
    /// Wait while UI element....
    /// </summary>
    [LocalizableScreenName(nameof(Properties.Resources.WaitWhileUIElement_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.WaitWhileUIElement_Description), typeof(Properties.Resources))]
    [LocalizableOptionList(typeof(Properties.Resources), nameof(Properties.Resources.WaitWhileUIElement_Option0), nameof(Properties.Resources.WaitWhileUIElement_Option1))]
    [LocalizableOptionsDescriptions(typeof(Properties.Resources), nameof(Properties.Resources.WaitWhileUIElement_Option0_Description), nameof(Properties.Resources.WaitWhileUIElement_Option1_Description))]
    [PathIndex(50, 50)]
    [Tags("Windows")]
    public class WaitWhileUIElement : DesktopUIXPathSearchBaseActivity
    {
        #region Properties

        /// <summary>
        /// Total time to keep re-validating whether the element exists (in seconds)
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.WaitWhileUIElement_Timeout_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.WaitWhileUIElement_Timeout_Description), typeof(Properties.Resources))]
        public int Timeout { get; set; } = 30;
        #endregion

        #region Public Methods

        /// <summary>
        /// Perform interaction with the activity. This is the method that actually does the activity.
        /// </summary>
        /// <param name="optionID">ID of option. This property will appear on the list when have more than 0 option. List has option index starting from 0</param>
        /// <returns></returns>
        public override void Execute(int? optionID)
        {
            // The whole wait is measured from this moment. Time spent inside each existence check
            // counts toward Timeout.
            var startTime = DateTime.Now;
            var timeout = TimeSpan.FromSeconds(Timeout);

            // The comparison is <=, so at least one check runs even when Timeout is 0.
            while (DateTime.Now.Subtract(startTime) <= timeout)
            {
                // A new ElementExist is created on every pass, so each check searches fresh. Its
                // own search time is set to Timeout, which it reads as milliseconds. For example,
                // Timeout 30 lets one check search for up to 30 milliseconds.
                var elementExists = new ElementExist
                {
                    XPath = XPath,
                    TimeToSearchElement = Timeout
                };
                elementExists.Execute(null);

                CheckPauseOrCancel();

                // Option 0 returns once the element exists and option 1 returns once it is gone.
                // optionID is expected to be non-null here.
                if (optionID!.Value == 0 && elementExists.Result)
                {
                    return;
                }
                else if (optionID.Value == 1 && !elementExists.Result)
                {
                    return;
                }
            }

            // Reached only when the wanted state was not seen before the deadline.
            throw new Exception(Properties.Resources.WaitWhileUIElement_Exception_Timeout);
        }

        /// <summary>
        /// String representation of activity in design mode
        /// </summary>
        /// <param name="optionID">ID of option. This property will appear on the list when have more than 0 option. List has option index starting from 0</param>
        /// <returns></returns>
        public override string GetRepresentation(int? optionID)
        {
            // Any option other than 0 gets the option 1 text.
            if (optionID!.Value == 0)
            {
                return Properties.Resources.WaitWhileUIElement_Option0_Representation;
            }

            return Properties.Resources.WaitWhileUIElement_Option1_Representation;
        }
        #endregion
    }
}
