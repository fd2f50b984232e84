/*
 * Login panel that shows placeholder hints in the account and password boxes, opens a web page for
 * registering or changing a password, and logs in over HTTP. On click, the password is hashed to
 * lowercase MD5 hex and sent with the trimmed, escaped account name. The reply's comma-separated
 * fields give a status and an ID, and the ID is used to fetch user info, which goes to the static
 * showN callback.
 */
namespace SolteTra.Module
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;
	using System.Net;
	using System.Security.Cryptography;
	using System.Diagnostics;
	using SolteTra.LogicUnit;
	using System.Windows.Threading;

	/// <summary>
	/// ucUserLogin.xaml 的交互逻辑
	/// </summary>
	public partial class ucUserLogin : UserControl
	{
		public delegate void showNickName(string nickName);
		/// <summary>
		/// Static, so one handler serves every instance; if it is unassigned at login, invoking it
		/// throws and the catch reports a login failure.
		/// </summary>
		public static showNickName showN;

		public ucUserLogin()
		{
			this.InitializeComponent();
		}

		private void userName_GotFocus(object sender, RoutedEventArgs e)
		{
			if (this.userName.Text == "请输入账号")
			{
				this.userName.Text = string.Empty;
			}
		}

		private void userName_LostFocus(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(this.userName.Text))
			{
				this.userName.Text = "请输入账号";
			}
		}

		/// <summary>
		/// The hint text sits over the password box; focusing it hides the hint and hands focus on
		/// to the box.
		/// </summary>
		private void txtHint_GotFocus(object sender, RoutedEventArgs e)
		{
			this.txtHint.Visibility = Visibility.Hidden;
			this.userPWD.Focus();
		}

		private void userPWD_LostFocus(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(this.userPWD.Password))
			{
				this.txtHint.Text = "请输入密码";
				this.txtHint.Visibility = Visibility.Visible;
			}
		}

		//跳转到注册界面
		private void userRegister_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start("explorer.exe", "http://www.vrportal.example/");

		}

		/// <summary>
		/// 修改密码界面
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void changePWD_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start("explorer.exe", "http://www.vrportal.example/");
		}

		//登陆
		private void imgLogin_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Blank input aborts with no message, but the account placeholder text is not
				// blank and passes this check.
				if (string.IsNullOrWhiteSpace(this.userName.Text) || string.IsNullOrWhiteSpace(this.userPWD.Password)) return;
				MD5 md5 = new MD5CryptoServiceProvider();
				// Encoding.Default is the system code page, so the hash of a non-ASCII password
				// can differ between machines.
				string md5PWD = BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(this.userPWD.Password))).Replace("-", "");
				string url = string.Format("http://open.market.vrportal.example/api/v1/user/login/{0}/{1}", Uri.EscapeDataString(this.userName.Text.Trim()), md5PWD.ToLower());
				WebClient wc = new WebClientto(3000);
				wc.Headers.Add("client_id", "YOUR_CLIENT_ID");
				byte[] retData = wc.DownloadData(url);
				string loginResult = Encoding.UTF8.GetString(retData);
				// Takes the second comma field, the text after its colon, then drops that text's
				// first and last characters: a reply a:1,b:"42" yields 42.
				string strUID = loginResult.Split(new char[] { ',' })[1];
				strUID = strUID.Split(new char[] { ':' })[1];
				strUID = strUID.Remove(0, 1);
				strUID = strUID.Remove(strUID.Length - 1);

				string success = loginResult.Split(new char[] { ',' })[0];
				// A status of 0 means failure, and the second field extracted above is then shown
				// as the message.
				if (success.Split(new char[] { ':' })[1] == "0")//信息错误
				{
					MivetorMessageBox.Show("信息提示", strUID);
					return;															
				}
				string strUserInfo = mivetorSocket.GetUserInfo(string.Format("http://open.market.vrportal.example/api/v1/user/{0}", strUID));
				if (!string.IsNullOrWhiteSpace(strUserInfo))
				{
					showN(strUserInfo);//登陆成功 显示个人信息
				}
				else
				{
					MivetorMessageBox.Show("信息提示", "请填写昵称");
				}
			}
			catch (Exception)
			{
				MivetorMessageBox.Show("信息提示", "登陆失败");
			}
		}

		private void imgLogin_MouseEnter(object sender, MouseEventArgs e)
		{
			this.imgLogin.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Images\" + "loginDown.png", UriKind.RelativeOrAbsolute));
		}

		private void imgLogin_MouseLeave(object sender, MouseEventArgs e)
		{
			this.imgLogin.Source = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + @"Images\" + "login.png", UriKind.RelativeOrAbsolute));
		}

		private void userPWD_GotFocus(object sender, RoutedEventArgs e)
		{
			this.txtHint.Visibility = Visibility.Hidden;
		}
	}
}
