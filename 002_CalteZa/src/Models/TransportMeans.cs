namespace CalteZa.Models
{
    /// <summary>
    /// A way of travelling; two with the same id are the same.
    /// </summary>
    public class TransportMeans
    {
        public int id { get; set; }
        public string name { get; set; }

        public override bool Equals(object obj)
        {
            return obj is TransportMeans other && other.id == id;
        }

        public override int GetHashCode()
        {
            return id;
        }
    }
}
