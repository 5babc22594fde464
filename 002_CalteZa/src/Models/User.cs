/*
 * Holds a user's profile data and derives a short display name and an image source for the avatar.
 */
using Xamarin.Forms;

namespace CalteZa.Models
{
    public class User
    {
        public string name { get; set; }
        public string surname { get; set; }
        public string email { get; set; }
        public int id { get; set; }
        public string username { get; set; }
        public FileSource avatar { get; set; }
        public UserPreferences preferences { get; set; }


        public string fullName
        {
            get
            {
                // "Anna" and "Rossi" give "Anna R."; without a surname only the name is shown.
                return this.name + (string.IsNullOrEmpty(this.surname) ? "" : " " + this.surname.Substring(0, 1) + ".");
            }
        }


        public string AvatarSource
        {
            get
            {
                // With no avatar the fixed image name is returned; otherwise the avatar's path is
                // used as is.
                if (this.avatar == null)
                {
                    return "user_images.png";
                }
                else
                {
                    return avatar.path;
                }
                
            }
        }
    }
}
