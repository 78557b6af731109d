/*
 * Reports right-to-left for Arabic, Hebrew and Persian UI cultures and left-to-right for all
 * others, reading CurrentUICulture on every access.
 */
using System.Globalization;
using System.Windows;

namespace Nokia.SpamFilter.UI.Utils
{
    public class FlowDirectionHelper
    {
        public FlowDirection FlowDirection
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                // Only specific cultures reach the switch, through their parent: "ar-SA" has
                // parent "ar" and gives right-to-left, while neutral "ar" itself gives
                // left-to-right.
                if (culture.IsNeutralCulture == false)
                {
                    switch (culture.Parent.Name)
                    {
                        case "ar":
                        case "he":
                        case "fa":
                            return FlowDirection.RightToLeft;

                        default:
                            return FlowDirection.LeftToRight;
                    }
                }
                else
                {
                    return FlowDirection.LeftToRight;
                }
            }
        }
    }
}
