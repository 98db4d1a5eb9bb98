/*
 * Floating card window that shows a contact's avatar beside the main window, shown and hidden
 * after a delay. Avatar tiles call ShowDelay and HideDelay, and two one-second DispatcherTimers
 * turn those calls into Show and Hide. The mouse-over flag keeps the card open while the pointer
 * is on it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Windows.Input;

using Solredex.CC.DigitalHelper;
using System.Windows.Threading;

namespace Solredex.CC.ContactsManagerControl
{
    /// <summary>
    /// CardLayerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CardLayerWindow : Window
    {
        /// <summary>
        /// Set while the pointer is over this window; the hide timer reads it to put off hiding.
        /// </summary>
        private bool IsMouse { get; set; }


        public DispatcherTimer m_EventAvatarTimer;
        public DispatcherTimer m_OutAvatarTimer;

        public CardLayerWindow()
        {
            InitializeComponent();

            this.MouseEnter += new MouseEventHandler(CardLayerWindow_MouseEnter);
            this.MouseLeave += new MouseEventHandler(CardLayerWindow_MouseLeave);
            
            //当鼠标移动到头像上时候，触发时间，执行窗体弹出
            m_EventAvatarTimer = new DispatcherTimer();
            m_EventAvatarTimer.Tick += new EventHandler(AvatarTimer_OnTick);//ticking事件
            // Show fires one second after ShowDelay; the timer keeps ticking until HideDelay stops
            // it, so Show is called again each second in the meantime.
            m_EventAvatarTimer.Interval = TimeSpan.FromSeconds(1.0f);

            m_OutAvatarTimer = new DispatcherTimer();
            m_OutAvatarTimer.Tick += new EventHandler(m_OutAvatarTimer_Tick);
            m_OutAvatarTimer.Interval = TimeSpan.FromSeconds(1.0f);

            this.Loaded += new RoutedEventHandler(CardLayerWindow_Loaded);
           

        }

        void CardLayerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var point = Application.Current.MainWindow.TranslatePoint(new Point(0, 0), this);

            // Places the window 70 pixels above the main window's top edge and just left of it,
            // with a 1-pixel gap.
            Top = this.PointToScreen(point).Y - 70;
            Left = Application.Current.MainWindow.Left - this.ActualWidth - 1;
        }

        void CardLayerWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            IsMouse = false;
        }

        void CardLayerWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouse = true;
        }

        public void ShowDelay()
        {
            m_EventAvatarTimer.Start();
            m_OutAvatarTimer.Stop();
        }

        /// <summary> 计时器判断触发
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AvatarTimer_OnTick(object sender, EventArgs e)
        {
            this.Show();
        }

        public void HideDelay()
        {
            m_EventAvatarTimer.Stop();
            m_OutAvatarTimer.Start();
        }

        void m_OutAvatarTimer_Tick(object sender, EventArgs e)
        {
            // While the pointer is on the card, hiding is retried each second, so moving from the
            // avatar onto the card keeps it open.
            if (IsMouse)
                return;

            m_OutAvatarTimer.Stop();
            this.Hide();
        }



        public void SetUserInfo(byte[] bytes)
        {
            try
            {
                // If the bytes fail to convert, the exception is swallowed and the previous image
                // stays.
                img.Source = ImageConvert.ByteToImageBrush(bytes).ImageSource;
            }
            catch (Exception)
            {
              
            }
        }

    }

}
