using System;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using TalraTec.ViewModels;
using TalraTec.Helpers;

namespace TalraTec.Views
{
    /// <summary>
    /// Interaction logic for TokenLoginView.xaml
    /// </summary>
    public partial class TokenLoginView
    {
        /// <summary>
        /// The forgot link is built from the ServerLink app setting when the window is created, so
        /// a changed setting takes effect only for new windows.
        /// </summary>
        private string ForgotPassLink = System.Configuration.ConfigurationManager.AppSettings["ServerLink"] + "/#mec-outlook";
        private string NeedHelpLink = "https://help.signature-app.example/knowledge-base/office-store-version";

        public TokenLoginView()
        {
            InitializeComponent();
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowStateChanged.ActiveAllWindows();
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ForgotPass_Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ForgotPassLink);
        }

        private void NeedHelp_Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(NeedHelpLink);
        }

        /// <summary>
        /// Async void is needed for an event handler. The login shows its own errors in the window;
        /// anything else is caught and written to the console here instead of escaping onto the
        /// dispatcher.
        /// </summary>
        private async void LoginWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try {
                if (e.Key == Key.Return)
                {
                    await ((LoginViewModel)DataContext).TokenLoginAsync(this);
                }
            } catch (Exception exp) {
                Console.WriteLine(exp.Message);
            }
        }


    }
}
