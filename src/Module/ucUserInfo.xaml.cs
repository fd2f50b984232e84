/*
 * User control that only loads its XAML-defined layout and adds no logic of its own.
 */
namespace SolteTra.Module
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// ucUserInfo.xaml 的交互逻辑
	/// </summary>
	public partial class ucUserInfo : UserControl
	{
		public ucUserInfo()
		{
			this.InitializeComponent();          
		}
	}
}
