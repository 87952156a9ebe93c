/*
 * Code-behind for the About view; it only loads its XAML content.
 */
namespace TalraTec.Views
{
    public partial class AboutView
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
