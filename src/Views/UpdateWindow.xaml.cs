/*
 * Code-behind for a small modal update prompt: a left-button press on the panel drags it, the
 * button closes it as a success, and the help button hands the help page to Process.Start.
 */
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using TalraTec.ViewModels;
using TalraTec.Helpers;

namespace TalraTec.Views
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow
    {
        private string NeedHelpLink = "https://help.signature-app.example/knowledge-base/office-store-version";

        public UpdateWindow()
        {
            InitializeComponent();
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Setting DialogResult closes the window and makes ShowDialog return true to its caller.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NeedHelp_Button_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(NeedHelpLink);
        }
    }
}
