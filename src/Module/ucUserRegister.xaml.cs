/*
 * User control that only loads its XAML-defined layout, with no further logic.
 */
namespace SolteTra.Module
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// ucUserRegister.xaml 的交互逻辑
	/// </summary>
	public partial class ucUserRegister : UserControl
	{
		public ucUserRegister()
		{
			this.InitializeComponent();
		}
	}
}
