/*
 * The signed-in account's numbers shown on the profile tab.
 */
namespace Zalsatra.Models
{
    public class InstaSelfUser
    {
        public string id { get; set; }
        public string username { get; set; }
        public string profile_picture { get; set; }
        public string follows { get; set; }
        public string followed_by { get; set; }
        public int mediaCount { get; set; }
    }
}
