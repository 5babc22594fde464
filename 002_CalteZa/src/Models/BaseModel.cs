using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalteZa.Models
{
    /// <summary>
    /// Base of the models and view models that bound views watch: a set property raises
    /// PropertyChanged under the name it is given.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
