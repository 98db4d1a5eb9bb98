/*
 * Asks for confirmation. Setting DialogResult closes a window shown through ShowDialog, which then
 * returns true.
 */
using System.Windows;

namespace Solredex.CC.PromptAppWindow
{
    /// <summary> 确认窗口：确定 DialogResult 为 true，取消为 false
    /// 
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        public ConfirmWindow()
        {
            InitializeComponent();
        }

        public void SetWarningText(string text)
        {
            txt_Warning.Text = text;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
