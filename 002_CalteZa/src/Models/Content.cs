namespace CalteZa.Models
{
    /// <summary>
    /// A text of a place or element; description may hold HTML, audio is its audio guide.
    /// </summary>
    public class Content
    {
        public string title { get; set; }
        public string short_description { get; set; }
        public string description { get; set; }
        public FileSource audio { get; set; }
    }
}
