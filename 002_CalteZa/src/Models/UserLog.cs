/*
 * Holds an id plus login and logout values, both kept as strings.
 */
namespace CalteZa.Models
{
    public class UserLog
    {
        public int id { get; set; }
        public string login { get; set; }
        public string logout { get; set; }
    }
}
