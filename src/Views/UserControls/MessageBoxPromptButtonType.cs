/*
 * Button sets for MessageBoxPrompt; any value besides OkCancel shows OK alone.
 */
namespace Nokia.SpamFilter.UI.Views.UserControls
{
    public enum MessageBoxPromptButtonType
    {
        OkCancel,
        Ok
    }
}
