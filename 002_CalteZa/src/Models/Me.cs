using System.Collections.Generic;

namespace CalteZa.Models
{
    /// <summary>
    /// The signed-in user with the categories and transport means the profile page offers.
    /// </summary>
    public class Me
    {
        public User user_data { get; set; }
        public List<Category> categories { get; set; }
        public List<TransportMeans> transport_means { get; set; }
    }
}
