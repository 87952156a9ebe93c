/*
 * Raises property change notifications for data binding and closes a view through a callback that
 * some other code assigns to Close.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalraTec
{
    public class BaseVeiwModel : INotifyPropertyChanged, ICloseWindow
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public Action Close { get; set; }

        /// <summary>
        /// Raises the event even when the value is unchanged; when called from a property setter,
        /// the property's name is filled in.
        /// </summary>
        public void Set<T>(ref T property, T value, [CallerMemberName] string propertyName="")
        {
            property = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public void CloseWindow()
        {
            // Does nothing while Close is unassigned.
            Close?.Invoke();
        }
    }
}
