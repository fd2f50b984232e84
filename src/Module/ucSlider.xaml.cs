/*
 * Reusable slider with minus and plus buttons, preset buttons and a number box, reporting changes
 * through one valuechange callback. Owners such as ucDeviceControl assign the callback and read
 * sliderControl.Value when it fires.
 */
using SolteTra.LogicUnit;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SolteTra.Module
{
    public partial class ucSlider : UserControl, System.Windows.Markup.IComponentConnector
    {

        public bool isLostFocus = false;
        public valueChange valuechange;
        public ucSlider()
        {
            this.InitializeComponent();
        }

        public delegate void valueChange();

        /// <summary>
        /// 设置-1值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSubtract_Click(object sender, RoutedEventArgs e)
        {
            // The number box is updated only here and in btnPlus_Click, then the callback fires;
            // the null check lets the slider work with no owner attached.
            sliderControl.Value -= 1;
            txtNumber.Text = sliderControl.Value.ToString();
            if (valuechange != null)
                valuechange();
        }

        /// <summary>
        /// 设置+1值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            sliderControl.Value += 1;
            txtNumber.Text = sliderControl.Value.ToString();
            if (valuechange != null)
                valuechange();
        }

        /// <summary>
        /// 滑动时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderControl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Forwards every slider change, including those from the preset buttons, to the
            // owner's callback.
            if (valuechange != null)
                valuechange();
        }

        private void btn0_Click(object sender, RoutedEventArgs e)
        {
            // Presets set only the slider value; the number box text is not updated here.
            sliderControl.Value = 0;
        }

        private void btn50_Click(object sender, RoutedEventArgs e)
        {
            sliderControl.Value = 50;
        }

        private void btn100_Click(object sender, RoutedEventArgs e)
        {
            sliderControl.Value = 100;
        }
    }
}
