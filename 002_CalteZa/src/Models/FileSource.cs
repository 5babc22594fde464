namespace CalteZa.Models
{
    /// <summary>
    /// A file on the server (image, icon, audio) by its URL.
    /// </summary>
    public class FileSource
    {
        public string path { get; set; }
    }

    /// <summary>
    /// The 360° photo of a place: a file with its own id and title.
    /// </summary>
    public class Photo360 : FileSource
    {
        public int id { get; set; }
        public string title { get; set; }
    }
}
