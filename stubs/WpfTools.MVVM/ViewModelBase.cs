// Stand-in for WpfTools.MVVM (outside library, not served): ViewModelBase, a view model that tells of its changed properties.
using System.ComponentModel;

namespace WpfTools.MVVM
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
