using Activities.Desktop.Core;
using BR.Core.Attributes;

namespace Activities.Desktop
{
    /// <summary>
    /// Element Exist
    /// </summary>
    [LocalizableScreenName(nameof(Properties.Resources.ElementExist_ScreenName), typeof(Properties.Resources))]
    [LocalizableDescription(nameof(Properties.Resources.ElementExist_Description), typeof(Properties.Resources))]
    [Tags("Windows")]
    public class ElementExist : DesktopUIXPathSearchBaseActivity
    {
        /// <summary>
        /// True when the element is found
        /// </summary>
        [LocalizableScreenName(nameof(Properties.Resources.ElementExist_Result_ScreenName), typeof(Properties.Resources))]
        [LocalizableDescription(nameof(Properties.Resources.ElementExist_Result_Description), typeof(Properties.Resources))]
        public bool Result { get; set; }

        /// <summary>
        /// Searches XPath for TimeToSearchElement milliseconds
        /// </summary>
        /// <param name="optionID">ID of option</param>
        public override void Execute(int? optionID)
        {
            Result = GetElement(new WindowsDesktopProvider(), XPath, TimeToSearchElement) is not null;
        }

        /// <summary>
        /// String representation of activity in design mode
        /// </summary>
        /// <param name="optionID">ID of option</param>
        /// <returns></returns>
        public override string GetRepresentation(int? optionID) => Properties.Resources.ElementExist_Representation;
    }
}
