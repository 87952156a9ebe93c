/*
 * A toggle control whose text follows a bool dependency property: the property's change callback
 * writes "On" or "Off" into Content, so binding Toggled is enough to update what is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TalraTec
{
    /// <summary>
    /// An on/off switch: each left click flips Toggled before the click's handlers run.
    /// </summary>
    public class SwipeButton : ContentControl
    {
        public static readonly DependencyProperty ToggledProperty = DependencyProperty.Register(
            nameof(Toggled), typeof(bool), typeof(SwipeButton),
            new PropertyMetadata(false, (d, e) => ((SwipeButton)d).Content = (bool)e.NewValue ? "On" : "Off"));

        public SwipeButton()
        {
            // The change callback runs only when Toggled changes, not for its default false, so
            // the starting text is set here.
            Content = "Off";
        }

        public bool Toggled
        {
            get { return (bool)GetValue(ToggledProperty); }
            set { SetValue(ToggledProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Toggled = !Toggled;
            base.OnMouseLeftButtonDown(e);
        }
    }
}
