/*
 * Upgrades the headset firmware. After a .hex file is picked and the headset opens, a background
 * thread runs SetBoardInfo.writeDFUData, which reports progress through imuUp. The result or the
 * exception text is then marshalled back to the window.
 */
using Microsoft.Win32;
using SolteTra.LogicUnit;
using System;
using System.Threading;
using System.Windows;

namespace SolteTra
{
    /// <summary>
    /// 固件升级: writes a firmware file (Intel HEX) to the headset and shows its progress.
    /// </summary>
    public partial class MessageSchedule : Window
    {
        public MessageSchedule()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "固件文件 (*.hex)|*.hex";
            // ShowDialog returns a nullable bool, so a cancelled dialog (false or null) closes the
            // window.
            if (dialog.ShowDialog(this) != true)
            {
                Close();
                return;
            }
            SetBoardInfo.casqueIntPtr = APIImport.hidOpen(0x2D28, 0x8820, null);
            if (SetBoardInfo.casqueIntPtr == IntPtr.Zero)
            {
                MivetorMessageBox.Show("提示信息", "未检测到您的设备，请检查连接。");
                Close();
                return;
            }
            // writeDFUData calls this off the UI thread.
            SetBoardInfo.imuUp = num => Dispatcher.BeginInvoke(new Action(() => pbSchedule.Value = num));
            // The file name is copied into a local before the thread starts, so the worker never
            // touches the dialog object.
            string file = dialog.FileName;
            Thread t = new Thread(() =>
            {
                bool done = false;
                string message;
                try
                {
                    // false leads to the format-failure message, and an exception's Message is
                    // shown in its place.
                    done = SetBoardInfo.writeDFUData(file);
                    message = done ? "升级完成" : "格式化失败";
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                }
                // The shared handle is reset on success, failure and exception alike.
                SetBoardInfo.casqueIntPtr = IntPtr.Zero;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Only a finished upgrade forces the bar to 1; otherwise it keeps the last
                    // value imuUp reported.
                    if (done)
                        pbSchedule.Value = 1;
                    txtMessage.Text = message;
                }));
            });
            // Background, so the worker does not keep the process alive after the window closes.
            t.IsBackground = true;
            t.Start();
        }
    }
}
