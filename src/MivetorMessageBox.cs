/*
 * Wraps MessageBox.Show, taking the title first and the message second.
 */
using System.Windows;

namespace SolteTra
{
    /// <summary>
    /// 提示框
    /// </summary>
    public class MivetorMessageBox
    {
        public static void Show(string title, string message)
        {
            MessageBox.Show(message, title);
        }
    }
}
