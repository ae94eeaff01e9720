/*
 * Base for the view models: RaisePropertyChanged notifies bindings and does nothing when no
 * handler is attached. The names passed must match the property names exactly.
 */
using System.ComponentModel;

namespace Galdebex.Updater.ViewModels
{
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
