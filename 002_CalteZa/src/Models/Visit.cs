using System.Runtime.CompilerServices;

namespace CalteZa.Models
{
    /// <summary>
    /// Setting visited_image raises a change notice so bound views refresh when the image arrives.
    /// </summary>
    public class Visit : BaseModel
    {
        private string _visited_image = "";

        public double distance { get; set; }
        public long duration { get; set; }
        public long enter { get; set; }
        public long exit { get; set; }
        public string type { get; set; }

        public TourPoi poi { get; set; }
        public string visited_image
        {
            get
            {
                return _visited_image;
            }
            set
            {
                _visited_image = value;
                OnPropertyChanged("visited_image");
            }
        }
    }
}
