/*
 * Notice window kept above all others, closed only by its OK button.
 */
using System.Windows;

namespace Liquid.Widget
{
    /// <summary>
    /// StartTip.xaml 的交互逻辑
    /// </summary>
    public partial class StartTip
    {
        public StartTip()
        {
            InitializeComponent();
            this.Topmost=true;
            vOK.Click+=(w,t)=>
            {
                Close();
            };
        }
    }
}
