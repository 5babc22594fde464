/*
 * Base for view models that expose commands to add and remove category and type filters, which
 * subclasses assign.
 */
using System.Windows.Input;

namespace CalteZa.ViewModel
{
    public abstract class CategoryViewModel:BaseViewModel
    {
        
        public ICommand addCategoryFilter { set; get; }
        public ICommand removeCategoryFilter { set; get; }
        public ICommand addTypeFilter { set; get; }
        public ICommand removeTypeFilter { set; get; }
    }
}
