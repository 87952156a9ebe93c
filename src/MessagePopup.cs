using System.Windows.Controls.Primitives;

namespace TalraTec
{
    /// <summary>
    /// A popup whose IsPopupOpen opens and closes it.
    /// </summary>
    public class MessagePopup : Popup
    {
        public bool IsPopupOpen
        {
            get { return IsOpen; }
            set { IsOpen = value; }
        }
    }
}
