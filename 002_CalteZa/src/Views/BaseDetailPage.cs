/*
 * Declares a class with a private scroll view field and an empty constructor.
 */
using CalteZa.ViewModel;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class BaseDetailPage
    {
       private ScrollView scroll;
        public BaseDetailPage()
        {
            
        }
    }
}
