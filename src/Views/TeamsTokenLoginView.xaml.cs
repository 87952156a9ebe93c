/*
 * Code-behind for the borderless token login window, with LoginViewModel as its DataContext.
 * Return submits the typed code through TokenLoginAsync, Escape or losing focus closes the help
 * popup, and the e-mail button opens the e-mail login window on the same view model, closing this
 * one in turn on success.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using TalraTec.ViewModels;
using TalraTec.Helpers;

namespace TalraTec.Views
{
    /// <summary>
    /// Interaction logic for TeamsTokenLoginView.xaml
    /// </summary>
    public partial class TeamsTokenLoginView
    {
        private string ForgotPassLink = System.Configuration.ConfigurationManager.AppSettings["ServerLink"] + "/editor#mec-outlook";
        private string NeedHelpLink = "https://help.signature-app.example/knowledge-base/office-store-version";

        public TeamsTokenLoginView()
        {
            InitializeComponent();
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowStateChanged.ActiveAllWindows();
        }

        /// <summary>
        /// The returned task is not awaited, so the handler returns while the login runs and the
        /// outcome shows through the view model's properties.
        /// </summary>
        private void LoginWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ((LoginViewModel)DataContext).LoginAsync(this);
            }
        }

        /// <summary>
        /// DragMove is valid only while the left button is down, hence the check.
        /// </summary>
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

        /// <summary>
        /// Reuses the toggle handler, which ignores its arguments, so null is passed for both.
        /// </summary>
        private void ForgotPass_Button_Click(object sender, RoutedEventArgs e)
        {
            ShowEmailField_Button_Click(null, null);
        }

        private void NeedHelp_Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(NeedHelpLink);
        }

        /// <summary>
        /// The e-mail login shares this window's view model; its success ends this window too.
        /// </summary>
        private void EMailLogin_Button_Click(object sender, RoutedEventArgs e)
        {
            var loginView = new LoginView() { DataContext = DataContext, Owner = this };
            if (loginView.ShowDialog() == true)
            {
                DialogResult = true;
            }
        }

        private void LoginWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Return submits the code without awaiting it; Escape closes only the popup, not the
            // window.
            if (e.Key == Key.Return)
            {
                ((LoginViewModel)DataContext).TokenLoginAsync(this);
            } else if (e.Key == Key.Escape) {
                PopUp.IsPopupOpen = false;
            }
        }

        /// <summary>
        /// Flips sentEmailBox between Visible and Collapsed; Collapsed also gives up its layout
        /// space.
        /// </summary>
        private void ShowEmailField_Button_Click(object sender, RoutedEventArgs e)
        {
            if (sentEmailBox.Visibility == Visibility.Visible)
            {
                sentEmailBox.Visibility = Visibility.Collapsed;
            } else {
                sentEmailBox.Visibility = Visibility.Visible;
            }
        }

        private void LoginWindow_Deactivated(object sender, EventArgs e)
        {
            
            // Closes the popup whenever the window loses focus, so it is shut when the user comes
            // back.
            PopUp.IsPopupOpen = false;
        }
    }
}
