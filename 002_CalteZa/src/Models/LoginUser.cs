namespace CalteZa.Models
{
    /// <summary>
    /// The user named in the login reply, next to the token.
    /// </summary>
    public class LoginUser
    {
        public string name { get; set; }
    }
}
