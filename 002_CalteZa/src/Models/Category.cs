namespace CalteZa.Models
{
    /// <summary>
    /// A category of places; two categories with the same id are the same.
    /// </summary>
    public class Category
    {
        public int id { get; set; }
        public string name { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Category other && other.id == id;
        }

        public override int GetHashCode()
        {
            return id;
        }
    }
}
