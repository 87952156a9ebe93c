/*
 * Settings dialog code-behind: OK sets DialogResult true, closing it so ShowDialog returns true.
 */
using System.Windows;

namespace TalraTec.Views
{
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
