using CalteZa.Models;

namespace CalteZa.ViewModel
{
    /// <summary>
    /// Base of the view models: the same change notice as the models'.
    /// </summary>
    public class BaseViewModel : BaseModel
    {
    }
}
