/*
 * The main window's code-behind keeps the app in the system tray. Closing only hides the window
 * unless IsNeedToClose was set, which the tray menu item and the view model's Close event do.
 * Minimizing, the minimize button and Escape also hide it, and double-clicking the tray icon shows
 * it again. It turns the detected Office version number into a year for a hover popup. It also
 * manages CefSharp browsers: each loaded browser hides the preloader and is kept until the
 * preloader shows again, and then it is disposed.
 */
using CefSharp.Wpf;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalraTec.Helpers;
using TalraTec.Services;
using TalraTec.Views;
using TalraTecApi;
using TalraTecApi.Model;

namespace TalraTec
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Checked in MainWin_Closing: while false, every close request is cancelled.
        /// </summary>
        public bool IsNeedToClose;

        public System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        public List<Signature> Signatures { get; set; }

        string NeedHelpLink = "https://help.signatures.example/knowledge-base/office-store-version";
        AboutView _aboutView;
        /// <summary>
        /// Stays "365" for any detected version other than the three mapped below.
        /// </summary>
        string OfficeVersion = "365";
        private List<ChromiumWebBrowser> _oldbrowsers = new List<ChromiumWebBrowser>();

        public MainWindow()
        {
            InitializeComponent();
            // Hooked only now: a login cancelled inside InitializeComponent closes the window for good.
            Closing += MainWin_Closing;
          
            // "16.0" maps to "2016", "15.0" to "2013" and "14.0" to "2010".
            switch (OfficeVersionDetector.getVersion())
            {
                case "16.0":
                    OfficeVersion = "2016";
                    break;
                case "15.0":
                    OfficeVersion = "2013";
                    break;
                case "14.0":
                    OfficeVersion = "2010";
                    break;
                default:
                    {
                        break;
                    }

            }
           
        }

        /// <summary>
        /// Builds the tray icon and its close item. When the DataContext implements ICloseWindow,
        /// the view model can exit through the same route. A minimized start hides the window right
        /// away.
        /// </summary>
        private void MainWin_Loaded(object sender, RoutedEventArgs e)
        {

            notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add("Close TalraTec", null, (ev, arg) =>
            {
                IsNeedToClose = true;
                notifyIcon.Visible = false;
                Close();
            });

            notifyIcon.Icon = new System.Drawing.Icon(System.Windows.Forms.Application.StartupPath + "/talratec_icon.ico");
            notifyIcon.Visible = true;
            notifyIcon.DoubleClick += delegate (object s, EventArgs a)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            };
            /*Close window action*/
            var dataContext = this.DataContext as ICloseWindow;
            if (dataContext != null)
                dataContext.Close += () =>
                {
                    IsNeedToClose = true;
                    notifyIcon.Visible = false;
                    Close();
                };
            if (WindowStateChanged.IsStartMin)
                Hide();
        }

        /// <summary>
        /// Hides the window on minimize. The tray double-click then restores it by setting Normal.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
                Hide();
            base.OnStateChanged(e);
        }

        private void MainWin_StateChanged(object sender, EventArgs e)
        {
            WindowStateChanged.StateChanged(WindowState);
        }

        private void MainWin_Activated(object sender, EventArgs e)
        {
            WindowStateChanged.ActiveAllWindows();
        }

        /// <summary>
        /// Hides the window in either case, so a cancelled close looks like a close.
        /// </summary>
        private void MainWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (WindowState != WindowState.Minimized) Hide();
            e.Cancel = !IsNeedToClose;
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Minimize_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void NeedHelp_Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(NeedHelpLink);
        }

        private void Sign_Out_Button_Click(object sender, RoutedEventArgs e)

        {
            // Clearing the id and the mode makes the new instance take the constructor's
            // empty-type path and show the login dialog.
            SettingsManager.UserId = "";
            SettingsManager.AppType = "";
            Process.Start(System.Windows.Forms.Application.ExecutablePath);
            // A new instance is started first and then the current process is killed, so closing
            // logic and the close guard are skipped; the tray icon is hidden first.
            notifyIcon.Visible = false;
            Process.GetCurrentProcess().Kill();

        }

       
        private void swBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            chbStart.IsChecked = swBtn.Toggled;
        }

        /// <summary>
        /// The preloader flag and the browser list are both changed through the window's
        /// Dispatcher. The script hides horizontal overflow and keeps vertical scrolling in the
        /// main frame.
        /// </summary>
        private void ChromiumWebBrowser_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
         {
            if (e.Frame.IsMain)
            {
                e.Browser.MainFrame.ExecuteJavaScriptAsync("document.body.style.overflow = 'hidden auto'", "about:blank", 1);
            }

            this.Dispatcher.Invoke(() => ((MainViewModel)this.DataContext).IsPreloaderVisible = false);
            // Loaded browsers are kept here and disposed the next time the preloader shows, which
            // is when the list is being refilled; the list is only touched on the UI thread.
            this.Dispatcher.Invoke(() => _oldbrowsers.Add(sender as ChromiumWebBrowser));
        }

        
        /// <summary>
        /// Each mouse-enter creates a new popup 19 below and 108 left of the button's top-left
        /// screen corner; Button_MouseLeave closes it.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            var point = ((Button)sender).PointToScreen(new Point(0, 0));
            _aboutView = new AboutView();
            _aboutView.Top = point.Y + 19;
            _aboutView.Left = point.X - 108;
            _aboutView.tbOfficeVersion.Text = "Office version : " + OfficeVersion;
            _aboutView.Show();
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            _aboutView.Close();
        }

        private void MainWin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Runs whenever the preloader becomes visible, which is when the list is about to be
        /// refilled. The browsers kept from earlier loads are disposed and the list is emptied.
        /// </summary>
        private void preloader_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as ProgressBar).IsVisible)
            {
                if(_oldbrowsers != null)
                {
                    foreach(var browser in _oldbrowsers)
                    {
                        browser.Dispose();
                    }
                    _oldbrowsers.Clear();
                }
            }
        }
    }
}
