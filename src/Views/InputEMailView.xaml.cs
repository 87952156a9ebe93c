/*
 * E-mail dialog code-behind: OK sets DialogResult true, which closes it and makes ShowDialog
 * return true.
 */
using System.Windows;

namespace TalraTec.Views
{
    public partial class InputEMailView
    {
        public InputEMailView()
        {
            InitializeComponent();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
