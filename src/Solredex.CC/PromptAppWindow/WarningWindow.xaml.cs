/*
 * Displays a single message. SetWarningText writes it into the window's text block, replacing any
 * earlier text.
 */
using System.Windows;

namespace Solredex.CC.PromptAppWindow
{
    /// <summary> 提示窗口，确定即关闭
    /// 
    /// </summary>
    public partial class WarningWindow : Window
    {
        public WarningWindow()
        {
            InitializeComponent();
        }

        public void SetWarningText(string text)
        {
            txt_Warning.Text = text;
        }
    }
}
