using System.Collections.Generic;

namespace CalteZa.Models
{
    /// <summary>
    /// A user's review: feedback is the number of stars.
    /// </summary>
    public class Review
    {
        public int id { get; set; }
        public string content { get; set; }
        public string short_content { get; set; }
        public int feedback { get; set; }
        public User user { get; set; }
    }

    /// <summary>
    /// One page of reviews with the addresses of the pages around it (null at either end).
    /// </summary>
    public class Reviews
    {
        public List<Review> data { get; set; }
        public string next_page_url { get; set; }
        public string prev_page_url { get; set; }
    }
}
