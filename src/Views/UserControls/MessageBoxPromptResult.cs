/*
 * The two prompt outcomes, Ok and Cancel, valued zero and one.
 */
namespace Nokia.SpamFilter.UI.Views.UserControls
{
    public enum MessageBoxPromptResult
    {
        Ok,
        Cancel
    }
}
