using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CalteZa.Models
{
    /// <summary>
    /// Regular opening hours from one day of the week to another.
    /// </summary>
    public class Opening
    {
        public string name { get; set; }
        public string day_from { get; set; }
        public string day_to { get; set; }
        public DateTime time_from_formatted { get; set; }
        public DateTime time_to_formatted { get; set; }
    }

    /// <summary>
    /// An opening out of the ordinary (a holiday, a closure) over a span of dates.
    /// </summary>
    public class SpecialOpening
    {
        public string name { get; set; }
        public DateTime date_from { get; set; }
        public DateTime date_to { get; set; }
        public SpecialOpeningType Type { get; set; }
    }

    public class SpecialOpeningType
    {
        public string name { get; set; }

        [JsonConverter(typeof(HexColorConverter))]
        public Color color { get; set; }
    }

    public class Contact
    {
        public string email { get; set; }
        public string phone { get; set; }
        public string website { get; set; }
    }
}
