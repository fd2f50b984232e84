/*
 * Shows the headset's live calibration state. On load it opens the headset into the shared
 * SetBoardInfo.casqueIntPtr, starts or resumes headsetThread, and installs cbCalibration so each
 * callback refreshes four text fields. Closing clears the flag and the callback.
 */
using SolteTra.LogicUnit;
using System;
using System.Threading;
using System.Windows;

namespace SolteTra
{
    /// <summary>
    /// 头盔校准: shows the calibration values that headsetThread reads from the headset.
    /// </summary>
    public partial class DialogCaliration : Window
    {
        public DialogCaliration()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // hidOpen gives IntPtr.Zero when no matching headset is connected, and the window then
            // closes at once.
            SetBoardInfo.casqueIntPtr = APIImport.hidOpen(0x2D28, 0x8820, null);
            if (SetBoardInfo.casqueIntPtr == IntPtr.Zero)
            {
                MivetorMessageBox.Show("提示信息", "未检测到您的设备，请检查连接。");
                Close();
                return;
            }
            // Equality with the combined flags matches only a background thread that has never
            // run, so Start is never called twice.
            if (SetBoardInfo.headsetThread.ThreadState == (ThreadState.Background | ThreadState.Unstarted))
            {
                SetBoardInfo.headsetThread.Start();
            }
            if (SetBoardInfo.headsetThread.ThreadState == (ThreadState.Background | ThreadState.Suspended))
            {
                SetBoardInfo.headsetThread.Resume();
            }
            // headsetThread calls this off the UI thread.
            SetBoardInfo.cbCalibration = () => Dispatcher.BeginInvoke(new Action(() =>
            {
                // The fields are read when the UI thread runs this, so it shows the latest
                // calibration values rather than those at callback time.
                txtAccuracy.Text = "精度: " + SetBoardInfo.calibration.Accuracy_State;
                txtState.Text = "校准状态: " + SetBoardInfo.calibration.Calibration_State;
                txtSensor.Text = "传感器: " + SetBoardInfo.calibration.Calibration_Sensor;
                txtRemainSecond.Text = "剩余时间: " + SetBoardInfo.calibration.Calibration_RemainSecond + "s";
            }));
            // Set after cbCalibration is in place; Window_Closed clears the flag before the
            // callback, the reverse order.
            SetBoardInfo.devIsCalibration = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SetBoardInfo.devIsCalibration = false;
            SetBoardInfo.cbCalibration = null;
        }
    }
}
