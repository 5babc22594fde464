/*
 * Describes one visit to a tour point with its distance, duration, enter and exit times, and an
 * image that notifies on change.
 */
using System.Runtime.CompilerServices;

namespace CalteZa.Models
{
    public class Visit : BaseModel
    {
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _visited_image = "";

        public double distance { get; set; }
        public long duration { get; set; }
        public long enter { get; set; }
        public long exit { get; set; }
        public string type { get; set; }

        public TourPoi poi { get; set; }

        /// <summary>
        /// When the visit begins and ends, e.g. "09:30 - 10:15" (enter and exit are ticks).
        /// </summary>
        public string startend => new System.DateTime(enter).ToString("HH:mm") + " - " + new System.DateTime(exit).ToString("HH:mm");
        public string visited_image
        {
            get
            {
                return _visited_image;
            }
            set
            {
                // Every set, even to the same value, passes visited_image to BaseModel's
                // OnPropertyChanged.
                _visited_image = value;
                OnPropertyChanged("visited_image");
            }
        }
    }
}
