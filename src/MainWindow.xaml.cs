using SolteTra.LogicUnit;
using SolteTra.Module;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SolteTra
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public delegate void setUIContent();
        public static setUIContent setUIBtnContent;

        public MainWindow()
        {
            // headsetThread and handThread exist before ucDeviceControl's handlers can run.
            SetBoardInfo.connectToDevice1();
            InitializeComponent();
            ucDeviceControl.swapImage = setBackImage;
            ucUserLogin.showN = showNickName;
            setBackImage();
        }

        /// <summary>
        /// 背景图跟随虚拟大屏状态
        /// </summary>
        private void setBackImage()
        {
            string image = SetBoardInfo.isVirtualRun ? "backVirtual.png" : "back.png";
            imgBack.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Images\" + image));
        }

        /// <summary>
        /// 登陆成功 显示个人信息
        /// </summary>
        private void showNickName(string nickName)
        {
            ucLogin.Visibility = Visibility.Collapsed;
            ucInfo.Visibility = Visibility.Visible;
            txtNickName.Text = nickName;
            txtNickName.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ucContentLib subscribes to the game list in its own Loaded handler, so the list is
        /// loaded only now.
        /// </summary>
        private void ucContent_Loaded(object sender, RoutedEventArgs e)
        {
            Thread t = new Thread(() => mivetorSocket.GetGameList("http://open.market.vrportal.example/api/v1/games"));
            t.IsBackground = true;
            t.Start();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ucDevice.UserControl_Unloaded(null, null);
        }
    }
}
