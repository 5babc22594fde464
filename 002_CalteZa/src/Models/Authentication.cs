/*
 * Login response holding the user and the token that later logged-in requests send.
 */
namespace CalteZa.Models
{
    public class Authentication
    {
        public LoginUser user { get; set; }
        public string token { get; set; }
    }
}
