using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CalteZa.Models
{
    /// <summary>
    /// What the map, the lists and the favourites hold: a Poi or an event. Two items are the same
    /// when they are of the same kind and have the same id, so a freshly loaded copy is found in
    /// the favourites. contents, images and icon are also read as Contents, Images and Icon.
    /// </summary>
    public class PoiOrEvent : BaseModel
    {
        private string _heart_image;
        private string _visited_image;

        public int id { get; set; }
        public string name { get; set; }
        public PoiOrEventType type { get; set; }
        public Rating rating { get; set; }
        public double star { get; set; }
        public double ave_feedback { get; set; }
        public GeoPosition geoposition { get; set; }
        public List<Content> contents { get; set; }
        public List<FileSource> images { get; set; }
        public FileSource cover { get; set; }
        public FileSource icon { get; set; }
        public Photo360 photo360 { get; set; }
        public List<Opening> normalopening { get; set; }
        public List<SpecialOpening> specialopening { get; set; }
        public List<Contact> contacts { get; set; }

        [JsonConverter(typeof(HexColorConverter))]
        public Color color { get; set; }

        [JsonIgnore]
        public List<Content> Contents { get => contents; set => contents = value; }

        [JsonIgnore]
        public List<FileSource> Images { get => images; set => images = value; }

        [JsonIgnore]
        public FileSource Icon { get => icon; set => icon = value; }

        /// <summary>
        /// The CaltezaFont glyph of the item's type.
        /// </summary>
        [JsonIgnore]
        public virtual string iconType => type?.icon_map;

        [JsonIgnore]
        public string heart_image
        {
            get => _heart_image;
            set
            {
                _heart_image = value;
                OnPropertyChanged("heart_image");
            }
        }

        [JsonIgnore]
        public string visited_image
        {
            get => _visited_image;
            set
            {
                _visited_image = value;
                OnPropertyChanged("visited_image");
            }
        }

        public override bool Equals(object obj)
        {
            return obj is PoiOrEvent other && (other is Poi) == (this is Poi) && other.id == id;
        }

        public override int GetHashCode()
        {
            return id * 2 + (this is Poi ? 1 : 0);
        }
    }

    /// <summary>
    /// Average of the reviews, as text with a dot.
    /// </summary>
    public class Rating
    {
        public string averages { get; set; }
    }
}
