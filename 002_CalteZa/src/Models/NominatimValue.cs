namespace CalteZa.Models
{
    /// <summary>
    /// A place found by name or by position; boundingbox is [south, north, west, east].
    /// </summary>
    public class NominatimValue
    {
        public string display_name { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
        public double[] boundingbox { get; set; }
    }
}
