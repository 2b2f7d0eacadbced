using System.Windows;

namespace VisualSafeMove2Common.GUI
{
    /// <summary>
    /// Questions and errors for the user, over the WPF message box.
    /// </summary>
    public static class MockableMessageBox
    {
        public static MessageBoxResult ShowQuestion(string message, string caption, MessageBoxButton buttons = MessageBoxButton.OKCancel)
        {
            return MessageBox.Show(message, caption, buttons, MessageBoxImage.Question);
        }

        public static MessageBoxResult ShowError(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
