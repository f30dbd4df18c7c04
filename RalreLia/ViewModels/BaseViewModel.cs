/*
 * Holds a page title and raises PropertyChanged each time it is set, so bound views refresh.
 * Derived view models call OnPropertyChanged to do the same for their own properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalreLia.ViewModels
{
    /// <summary>
    /// Base of the page view models: a title that bindings follow.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        string title = string.Empty;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                // This raises the event even when the new value equals the old one;
                // CallerMemberName supplies "Title".
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
