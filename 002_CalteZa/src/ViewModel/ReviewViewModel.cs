/*
 * Wraps one review for binding; the constructor sets it through the property, so the change notice
 * fires.
 */
using CalteZa.Models;
using CalteZa.Utils;


namespace CalteZa.ViewModel
{
    public class ReviewViewModel:BaseViewModel
    {

        private Models.Review _review;
        


        public Models.Review review
        {
            get { return _review; }
            set
            {
                _review = value;
                OnPropertyChanged("review");
            }
        }
        

        public ReviewViewModel(Models.Review review)
        {
            this.review = review;

        }
       

    }


}
