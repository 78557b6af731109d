// Stand-in for System.Windows.MessageBox: the phone shows the box and waits for the user's answer,
// which the host gives through PhoneStandIn.Device.AnswerMessageBox.
using PhoneStandIn;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }

    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var answer = PhoneStandIn.Device.AnswerMessageBox;
            if (answer == null) return MessageBoxResult.OK;
            return answer(messageBoxText, caption, button);
        }
    }
}
