/*
 * Code-behind for the login view; it only loads its XAML content.
 */
namespace TalraTec.Views
{
    public partial class LoginView
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
