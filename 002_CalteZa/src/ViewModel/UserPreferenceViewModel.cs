/*
 * Exposes four command properties for adding and removing categories and transport means; the
 * constructor assigns none of them.
 */
using System.Windows.Input;
using CalteZa.Models;

namespace CalteZa.ViewModel
{
    public class UserPreferenceViewModel: BaseViewModel
    {
        
        
        public ICommand addCategory { get; set; }
        public ICommand removeCategory { get; set; }

        public ICommand addTransportMeans { get; set; }
        public ICommand removeTransportMeans { get; set; }

        public UserPreferenceViewModel()
        {
        }


        
    }
}
