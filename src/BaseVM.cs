/*
 * Base for view models: notify raises PropertyChanged, and CallerMemberName fills in the calling
 * property's name when none is given.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fenbevel
{
    public abstract class BaseVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void notify([CallerMemberName] string propertyName = "")
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }


}
