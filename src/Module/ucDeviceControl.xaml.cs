/*
 * Settings panel that connects slider and checkbox input to a head-mounted device, saved
 * configuration, the registry and a socket-driven virtual screen. The constructor attaches each
 * ucSlider's valuechange callback and restores saved slider and checkbox values, and Unloaded
 * writes the slider numbers back. Device actions go through the static SetBoardInfo.casqueIntPtr
 * handle: most buttons open it with APIImport.hidOpen before use and set it back to IntPtr.Zero
 * afterward, and lightChange and voiceChange send bytes through whichever handle is current at
 * that moment. Virtual-screen commands are short "code:value" strings sent through mivetorSocket,
 * and the toggle button's label follows SetBoardInfo.isVirtualRun.
 */
using SolteTra.LogicUnit;
using SolteTra.Utility.helper;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SolteTra.Module
{
    public partial class ucDeviceControl : UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Holds the byte most recently parsed for a device command; lightChange and voiceChange
        /// both write it.
        /// </summary>
        private byte bvar;
        private Process p = null;
        /// <summary>
        /// Static, so one callback is shared by every instance; btnSetVirtualDesktop_Click calls it
        /// without a null check, so it must be assigned before that button is clicked.
        /// </summary>
        public static setBackImage swapImage;
        public delegate void setBackImage();

        public ucDeviceControl()
        {
            this.InitializeComponent();
            // Handlers are attached before the saved values are assigned below, so slider change
            // notifications raised by those assignments already reach them.
            ucLight.valuechange += new ucSlider.valueChange(lightChange);
            ucVoice.valuechange += new ucSlider.valueChange(voiceChange);
            ucMouseSensitive.valuechange += new ucSlider.valueChange(MouseSensitive);
            ucDistance.valuechange += new ucSlider.valueChange(controlDistance);
            // Lets the main window refresh the virtual-screen button label through setBtnUI.
            MainWindow.setUIBtnContent += new MainWindow.setUIContent(setBtnUI);
            ucDistance.sliderControl.TickFrequency=20;
            ucLight.sliderControl.Value = int.Parse(SetConfig.GetConfig("Light", 2));
            ucVoice.sliderControl.Value = int.Parse(SetConfig.GetConfig("Volume", 2));
            ucMouseSensitive.sliderControl.Value = int.Parse(SetConfig.GetConfig("Sensitive", 2));
            // Setting IsChecked here can raise the Checked handlers; chkCStart_Checked does
            // nothing at this point because IsLoaded is still false.
            chkCStart.IsChecked = bool.Parse(SetConfig.GetConfig("isStart", 1));
            chkCSleep.IsChecked = bool.Parse(SetConfig.GetConfig("isSleep", 1));
            this.p = Process.GetCurrentProcess();
            if (SetBoardInfo.isVirtualRun)
            {
                btnSetVirtualDesktop.Content = "关闭蚁视虚拟大屏";
            }
            else
            {
                btnSetVirtualDesktop.Content = "启动蚁视虚拟大屏"; 
            }
        }

        private void MouseSensitive()
        {
            // Scales the slider value by 20, e.g. a slider value of 5 gives a sensitivity of 100.
            SetBoardInfo.mouseSensitive = ucMouseSensitive.sliderControl.Value*20;
        }

        private void lightChange()
        {
            try
            {
                // Parse accepts only whole numbers from 0 to 255 in text form; anything else
                // throws and the empty catch drops the change, so no command is sent.
                bvar = byte.Parse(ucLight.sliderControl.Value.ToString());
                // Sends command 133 with the brightness byte through the current shared handle,
                // which is IntPtr.Zero unless a button has opened the device.
                SetStatusFunc.setHMDState(SetBoardInfo.casqueIntPtr, 133, bvar);
            }
            catch
            {
          
            }
        }

        private void voiceChange()
        {
            try
            {
                bvar = byte.Parse(ucVoice.sliderControl.Value.ToString());
                // Same path as lightChange, but with command 132 for the volume slider.
                SetStatusFunc.setHMDState(SetBoardInfo.casqueIntPtr, 132, bvar);
            }
            catch
            {
           
            }
        }

        /// <summary>
        /// 用户控件加载成功
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads the sleep and start flags into SetBoardInfo each time the control loads.
            SetBoardInfo.isCSleep = bool.Parse(SetConfig.GetConfig("isSleep", 1));
            SetBoardInfo.isCStart = bool.Parse(SetConfig.GetConfig("isStart", 1));
            meGIF.Source = new Uri(AppDomain.CurrentDomain.BaseDirectory + "Images\\wait.gif");
            // Removing before adding keeps a single subscription when Loaded fires more than once,
            // so visibleGif is not called twice per event.
            mivetorSocket.sg -= new mivetorSocket.showGif(this.visibleGif);
            mivetorSocket.sg += new mivetorSocket.showGif(this.visibleGif);
        }

        public void visibleGif(bool flag)
        {
            // Invoke runs the change on the control's UI thread and waits for it, so the socket
            // side can call this from another thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (flag)
                    meGIF.Visibility = Visibility.Visible;
                else
                    meGIF.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// 去初始化用户控件时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Values are saved from each slider's number box text, not from the slider value
            // itself.
            SetConfig.setConfig("Volume", ucVoice.txtNumber.Text);
            SetConfig.setConfig("Light", ucLight.txtNumber.Text);
            SetConfig.setConfig("Sensitive", ucMouseSensitive.txtNumber.Text);
        }

        /// <summary>
        /// 连接/断开设备记录角度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkCmouse_Checked(object sender, RoutedEventArgs e)
        {
            // The cast needs IsChecked to be true or false; a null value would throw here.
            SetBoardInfo.isCMouse =(bool) chkCmouse.IsChecked;
            if (SetBoardInfo.isCMouse)
            {
                // Head and hand mouse modes exclude each other, so turning this on clears the hand
                // box.
                chkHandCmouse.IsChecked = false;
                // The opened handle goes into shared state that lightChange and voiceChange also
                // use.
                SetBoardInfo.casqueIntPtr=APIImport.hidOpen(11560, 34848);
                if (SetBoardInfo.casqueIntPtr == IntPtr.Zero)
                {
                    MivetorMessageBox.Show("提示信息", "未检测到您的设备，请检查连接。");
                    // Unchecking re-enters this handler on the false branch, which suspends the
                    // thread only if it is running and clears the handle again.
                    chkCmouse.IsChecked = false;
                    return;
                }
                // Centers the cursor on the primary screen before tracking starts, e.g. a 1920 by
                // 1080 screen gives 960, 540.
                int x = (int)System.Windows.SystemParameters.PrimaryScreenWidth / 2;
                int y = (int)System.Windows.SystemParameters.PrimaryScreenHeight / 2;
                APIImport.SetCursorPos(x,y);
                // Thread state is compared as a whole value: the thread starts only if it is
                // exactly background and unstarted, and resumes only if exactly background and
                // suspended.
                if (SetBoardInfo.headsetThread.ThreadState == (System.Threading.ThreadState.Background | System.Threading.ThreadState.Unstarted))
                {
                    SetBoardInfo.headsetThread.Start();
                }
                if (SetBoardInfo.headsetThread.ThreadState == (System.Threading.ThreadState.Background | System.Threading.ThreadState.Suspended))
                {
                    SetBoardInfo.headsetThread.Resume();
                }
            }
            else
            {
                // Suspends only a background thread in no other state, that is, one that is
                // running.
                if (SetBoardInfo.headsetThread.ThreadState == System.Threading.ThreadState.Background)
                    SetBoardInfo.headsetThread.Suspend();
                SetBoardInfo.casqueIntPtr = IntPtr.Zero;
            }
        }

        private void chkCSleep_Checked(object sender, RoutedEventArgs e)
        {
            // The sleep flag is written to config at once, unlike slider values, which wait for
            // Unloaded.
            SetBoardInfo.isCSleep =(bool) chkCSleep.IsChecked;
            SetConfig.setConfig("isSleep", chkCSleep.IsChecked.ToString());
        }

        ///开机自动启动
        private void chkCStart_Checked(object sender, RoutedEventArgs e)
        {
            // Skips the registry work while the constructor restores the saved checkbox state.
            if (IsLoaded)
            {
                string exePath = AppDomain.CurrentDomain.BaseDirectory+"SolteTra.exe";
                // CreateSubKey opens the current user's Run key or creates it; entries there are
                // launched when the user logs on.
                Microsoft.Win32.RegistryKey _isStartKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Run");
                if (chkCStart.IsChecked == true)
                {
                    _isStartKey.SetValue("MivetorSet1", exePath);
                }
                else
                {
                    // Passing false means a missing entry is ignored instead of throwing.
                    _isStartKey.DeleteValue("MivetorSet1", false);
                }
                _isStartKey.Close();
                SetConfig.setConfig("isStart", chkCStart.IsChecked.ToString());
            }
        }

        /// <summary>
        /// 开始校准
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStartCalibration_Click(object sender, RoutedEventArgs e)
        {
            new DialogCaliration()
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            }.ShowDialog();
        }

        private void chkHandCmouse_Checked(object sender, RoutedEventArgs e)
        {
            // Unchecking just turns hand tracking off; no device check is needed.
            if (chkHandCmouse.IsChecked == false)
            {
                SetBoardInfo.SetHandImu(false);
                return;
            }
            // The head-mouse box is cleared only when this box is being checked.
            chkCmouse.IsChecked = false;

            // The hand device is opened only to test that it is present; unlike the head device,
            // the handle is not stored.
            if (APIImport.hidOpen(11560, 39200) == IntPtr.Zero)
            {
                MivetorMessageBox.Show("提示信息", "未检测到您的设备，请检查连接。");
                chkHandCmouse.IsChecked = false;
                return;
            }
            SetBoardInfo.SetHandImu(true);
        }

        private void btnWriteDFU_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog blocks until the dialog closes; any exception it raises is shown in a
                // message box instead of propagating.
                new MessageSchedule()
                {
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
                }.ShowDialog();
            }
            catch (Exception ex)
            {
                MivetorMessageBox.Show("信息提示", ex.Message);
            }
        }

        private void btnSetVirtualDesktop_Click(object sender, RoutedEventArgs e)
        {
            if (!SetBoardInfo.isVirtualRun)
            {
                MivetorMessageBox.Show("信息提示", "蚁视虚拟大屏现为测试版本，暂不保证运行效果！");
                // If setVD reports failure, the method returns before changing the flag, label or
                // image.
                if (!SetBoardInfo.setVD())
                {
                    return;
                    }
                SetBoardInfo.isVirtualRun = true;
                btnSetVirtualDesktop.Content = "关闭蚁视虚拟大屏";
            }
            else
            {
                // The stop command is sent before the flag is cleared.
                mivetorSocket.Send("3:0");
                SetBoardInfo.isVirtualRun = false;
                btnSetVirtualDesktop.Content = "开启蚁视虚拟大屏";
            }
            // Runs after both branches so the image matches the new isVirtualRun state.
            swapImage();
        }

        public void setBtnUI()
        {
            if (SetBoardInfo.isVirtualRun)
                btnSetVirtualDesktop.Content = "关闭蚁视虚拟大屏";
            else
                btnSetVirtualDesktop.Content = "开启蚁视虚拟大屏";
        }
        
        private void controlDistance()
        {
            // The value is appended as text, e.g. a slider value of 40 sends "2:40"; TickFrequency
            // 20 from the constructor places ticks on multiples of 20.
            mivetorSocket.Send("2:" + ucDistance.sliderControl.Value);
        }
        
        private void chkCamber_Checked(object sender, RoutedEventArgs e)
        {
            // Shape messages go out only while the virtual screen runs: 1:2 for this box and 1:1
            // for the plane box.
            if (SetBoardInfo.isVirtualRun)
            {
                mivetorSocket.Send("1:2");
            }
        }

        private void chkPlane_Checked(object sender, RoutedEventArgs e)
        {
            if (SetBoardInfo.isVirtualRun)
            {
                mivetorSocket.Send("1:1");
            }
        }

        private void btnVoice_Click(object sender, RoutedEventArgs e)
        {
            // The slider is shown only if the head device opens; hiding it clears the shared
            // handle, which also affects every other user of SetBoardInfo.casqueIntPtr, such as
            // head-mouse mode.
            if (ucVoice.Visibility == Visibility.Hidden)
            {
               SetBoardInfo.casqueIntPtr= APIImport.hidOpen(11560, 34848);
               if (SetBoardInfo.casqueIntPtr == IntPtr.Zero)
               {
                   MivetorMessageBox.Show("提示信息", "未检测到您的设备，请检查连接。");
                   return;
               }
                ucVoice.Visibility = Visibility.Visible;
                ucVoice.sliderControl.Focus();
            }
            else
            {
                ucVoice.Visibility = Visibility.Hidden;
                SetBoardInfo.casqueIntPtr = IntPtr.Zero;
            }
        }

        private void btnLight_Click(object sender, RoutedEventArgs e)
        {
            if (ucLight.Visibility == Visibility.Hidden)
            {
                // Same open, show and clear sequence as btnVoice_Click, for the brightness slider.
                SetBoardInfo.casqueIntPtr = APIImport.hidOpen(11560, 34848);
                if (SetBoardInfo.casqueIntPtr == IntPtr.Zero)
                {
                    MivetorMessageBox.Show("提示信息", "未检测到您的设备，请检查连接。");
                    return;
                }
                ucLight.Visibility = Visibility.Visible;
                ucLight.sliderControl.Focus();
            }
            else
            {
                ucLight.Visibility = Visibility.Hidden;
                SetBoardInfo.casqueIntPtr = IntPtr.Zero;
            }
        }

        private void ucLight_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus hides the slider and clears the handle, just like a second click on the
            // button.
            ucLight.Visibility = Visibility.Hidden;
            SetBoardInfo.casqueIntPtr = IntPtr.Zero;
        }

        private void ucVoice_LostFocus(object sender, RoutedEventArgs e)
        {
            ucVoice.Visibility = Visibility.Hidden;
            SetBoardInfo.casqueIntPtr = IntPtr.Zero;
        }

        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            CommonFun.SteamReplace();
        }

        private void btnStartCourse_Click(object sender, RoutedEventArgs e)
        {
            // The head device is opened only to confirm it is connected, and the handle is cleared
            // before the course starts.
            SetBoardInfo.casqueIntPtr = APIImport.hidOpen(11560, 34848);
            if (SetBoardInfo.casqueIntPtr == IntPtr.Zero)
            {
                MivetorMessageBox.Show("提示信息", "未检测到您的设备，请检查连接。");
                return;
            }
            SetBoardInfo.casqueIntPtr = IntPtr.Zero;
            CommonFun.DevCourse();
        }

        private void meGIF_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinds to one second rather than zero, so playback keeps looping from that point.
            meGIF.Position= TimeSpan.FromSeconds(1);
        }
    }
}
