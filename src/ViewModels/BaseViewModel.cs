/*
 * Base of the view models: OnPropertyChanged raises PropertyChanged with a property's name so
 * bound views reread it.
 */
using System.ComponentModel;

namespace IxvaTra.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
