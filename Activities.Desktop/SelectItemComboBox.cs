using BR.Core.Attributes;
using BR.Remote;
using Activities.Desktop.Core;
using System;

namespace Activities.Desktop
{
    /// <summary>
    /// SelectItemComboBox
    /// </summary>
    [LocalizableScreenName(nameof(Properties.Resources.SelectItemComboBox_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.SelectItemComboBox_Description), typeof(Properties.Resources))]
    [LocalizableOptionList(typeof(Properties.Resources), nameof(Properties.Resources.SelectItemComboBox_Option0), nameof(Properties.Resources.SelectItemComboBox_Option1), nameof(Properties.Resources.SelectItemComboBox_Option2), nameof(Properties.Resources.SelectItemComboBox_Option3))]
    [LocalizableOptionsDescriptions(typeof(Properties.Resources), nameof(Properties.Resources.SelectItemComboBox_Option0_Description), nameof(Properties.Resources.SelectItemComboBox_Option1_Description), nameof(Properties.Resources.SelectItemComboBox_Option2_Description), nameof(Properties.Resources.SelectItemComboBox_Option3_Description))]
    [Tags("Windows")]
    public class SelectItemComboBox : DesktopUISearchWithTimeOutBaseActivity, ICitrixRuntimerActivity
    {

        /// <summary>
        /// UI element element like botton, textbox
        /// </summary>
        [LocalizableScreenName(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_XPath_ScreenName), typeof(global::Desktop.Core.Properties.Resources))]
        [LocalizableDescription(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_XPath_Description), typeof(global::Desktop.Core.Properties.Resources))]
        [Options(0, 2)]
        [VisualProviderConverter(typeof(WindowsVisualProviderConverter))]
        [IsRequired]
        public string XPath { get; set; }

        /// <summary>
        /// UI element element which you location to click
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.SelectItemComboBox_Element_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.SelectItemComboBox_Element_Description), typeof(Properties.Resources))]
        [Options(1, 3)]
        [IsRequired]
        public UIElement Element { get; set; }

        /// <summary>
        /// Type of the Runtimer to execute this activity with
        /// </summary>
        [LocalizableScreenName(nameof(global::Desktop.Core.Properties.Resources.RuntimerKind_ScreenName), typeof(global::Desktop.Core.Properties.Resources))]
        [LocalizableDescription(nameof(global::Desktop.Core.Properties.Resources.RuntimerKind_Description), typeof(global::Desktop.Core.Properties.Resources))]
        public RuntimerKind RuntimerKind { get; set; }

        /// <summary>
        /// Amount of second will execute again when timeout
        /// </summary>
        [LocalizableScreenName(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_SearchTimeout_ScreenName), typeof(global::Desktop.Core.Properties.Resources))]
        [LocalizableDescription(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_SearchTimeout_Description), typeof(global::Desktop.Core.Properties.Resources))]
        [Options(0, 2)]
        public int SearchTimeout { get; set; } = 4;

        /// <summary>
        /// Interval of time to search for element (millisecond)
        /// </summary>
        [LocalizableScreenName(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_TimeToSearchElement_ScreenName), typeof(global::Desktop.Core.Properties.Resources))]
        [LocalizableDescription(nameof(global::Desktop.Core.Properties.Resources.XPathSearchBaseActivity_TimeToSearchElement_Description), typeof(global::Desktop.Core.Properties.Resources))]
        [Options(0, 2)]
        public int TimeToSearchElement { get; set; } = 30;

        #region Item Index

        /// <summary>
        /// ItemIndex is the index of the item in the Selection box (Option 0) / Combobox (Option 1) that needs to be selected
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.SelectItemComboBox_ItemIndex_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.SelectItemComboBox_ItemIndex_Description), typeof(Properties.Resources))]
        [Options(0, 1)]
        [IsRequired]
        public int ItemIndex { get; set; }

        #endregion

        #region Item name

        /// <summary>
        /// The textbox displays the name of the item in the Selection box (Option 2) or Combobox (Option 3) that needs to be selected
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.SelectItemComboBox_ItemName_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.SelectItemComboBox_ItemName_Description), typeof(Properties.Resources))]
        [Options(2, 3)]
        [IsRequired]
        public string ItemName { get; set; } = string.Empty;
        #endregion

        #region Base

        /// <summary>
        /// Perform interaction with the activity. This is the method that actually does the activity
        /// </summary>
        /// <param name="optionID">ID of option. This property will appear on list when have more than 0 option. List has option index start from 0</param>
        public override void Execute(int? optionID)
        {
            // Options 0 and 1 select by position, so only they reject a negative ItemIndex;
            // options 2 and 3 select by ItemName and ignore the index.
            if (ItemIndex < 0 && (optionID == 0 || optionID == 1))
            {
                throw new ArgumentOutOfRangeException(nameof(ItemIndex), ItemIndex, Properties.Resources.SelectItemComboBox_ItemIndex_ArgumentOutOfRangeException);
            }

            // Starts as null so the search loop below runs at least once and the check after the
            // branches can tell whether anything was found.
            DesktopUIElementUIA3? element = default!;

            // Options 0 and 2 locate the element by XPath, while options 1 and 3 take the Element
            // property as given.
            if (optionID is 0 or 2)
            {
                WindowsDesktopProvider desktopProvider = new();

                DateTime startTime = DateTime.Now;

                // With a positive SearchTimeout the search repeats until an element is found or
                // SearchTimeout seconds have passed since startTime. For example, 4 gives 4 *
                // DurationOfSecond milliseconds. Zero or a negative value means a single attempt.
                if (SearchTimeout > 0)
                {
                    while (element is null)
                    {
                        // Each pass checks for pause or cancel first, so a stopped run does not
                        // wait out the whole timeout.
                        CheckPauseOrCancel();
                        element = (DesktopUIElementUIA3)GetElement(desktopProvider, XPath, TimeToSearchElement);

                        // Elapsed time is checked only after an attempt, so one GetElement call
                        // can run past the limit by up to its own TimeToSearchElement.
                        if ((DateTime.Now - startTime).TotalMilliseconds >= SearchTimeout * DurationOfSecond) break;
                    }
                }
                else
                {
                    element = (DesktopUIElementUIA3)GetElement(desktopProvider, XPath, TimeToSearchElement);
                }
            }
            else if (optionID is 1 or 3) element = Element as DesktopUIElementUIA3;

            // The element is null here when the search timed out, when Element is not a
            // DesktopUIElementUIA3, or when optionID is outside 0 to 3.
            if (element is null)
                throw new Exception(global::Desktop.Core.Properties.Resources.Message_ElementNotFound);

            bool result = false;
            try
            {
                // An unknown optionID gives false, which surfaces as the "not selected" exception
                // below rather than a silent success.
                result = optionID switch
                {
                    0 => element.SelectItemInElement(ItemIndex),
                    1 => element.SelectItemInElement(ItemIndex),
                    2 => element.SelectItemInElement(ItemName),
                    3 => element.SelectItemInElement(ItemName),
                    _ => false
                };
            }
            catch (NullReferenceException ex)
            {
                // In a 32-bit process, a NullReferenceException with the runtime's default message
                // is reported as the platform being unsupported. Any other NullReferenceException
                // is rethrown unchanged.
                if (!Environment.Is64BitProcess && ex.Message.Contains("Object reference not set to an instance of an object."))
                {
                    throw new PlatformNotSupportedException(Properties.Resources.SelectItemComboBox_PlatformNotSupportedException);
                }
                throw;
            }

            // Options 0 and 2 dispose the element that their search found, whether or not the item
            // was selected. An element passed in through Element is never disposed by this step.
            if (optionID is 0 or 2)
                element.Dispose();

            // A selection call that returns false is an error, so a run never continues as if the
            // item had been picked.
            if (!result) throw new Exception(Properties.Resources.SelectItemComboBox_Message_NotSelected);
        }

        /// <summary>
        /// String representation of activity in design mode
        /// </summary>
        /// <param name="optionID">ID of option. This property will appear on the list when have more than 0 option. List has option index start from 0</param>
        /// <returns></returns>
        public override string GetRepresentation(int? optionID) =>
            optionID switch
            {
                0 => Properties.Resources.SelectItemComboBox_Representation_Option0,
                1 => Properties.Resources.SelectItemComboBox_Representation_Option1,
                2 => Properties.Resources.SelectItemComboBox_Representation_Option2,
                3 => Properties.Resources.SelectItemComboBox_Representation_Option3,
                _ => throw new NotImplementedException()
            };

        /// <inheritdoc/>
        public override IRemoteRuntimer? GetRemoteRuntimer(int? selectedOption)
        {
            // Option 0 always runs locally and never uses a remote runtimer, whatever RuntimerKind
            // says.
            if (selectedOption == 0) return default;
            return RuntimerKind is RuntimerKind.Citrix ? this.GetCitrixRuntimer() : default; // The other types will return null untill we have runtimers for them
        }
        #endregion
    }
}
