using System.Windows;

namespace Beltezo.Client.Common
{
    /// <summary>Message boxes of the client.</summary>
    public static class Message
    {
        public static void Info(string message)
        {
            MessageBox.Show(message, "提示", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void Warn(string message)
        {
            MessageBox.Show(message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void Error(string message)
        {
            MessageBox.Show(message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>Asks a yes/no question: MessageButtonResult.Yes (1) or MessageButtonResult.No (0).</summary>
        public static int ConfirmYesNo(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes ? MessageButtonResult.Yes : MessageButtonResult.No;
        }
    }

    /// <summary>The answers of Message.ConfirmYesNo.</summary>
    public static class MessageButtonResult
    {
        public const int No = 0;
        public const int Yes = 1;
    }
}
