/*
 * A saved "flerte": an Instagram account and/or a phone contact, with the user's rating and
 * notes. Stored in the Favorites table of Database.db3.
 */
using SQLite;

namespace Zalsatra.Models
{
    public class Favorites
    {
        string username = "";

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string IdInsta { get; set; }

        /// <summary>Empty text rather than null, since the search reads it without a null check.</summary>
        public string Username
        {
            get => username;
            set => username = value ?? "";
        }

        public string FullName { get; set; }
        public string ProfilePicture { get; set; }
        public string Number { get; set; }
        public string Birthday { get; set; }
        public double Rating { get; set; }
        public string Observations { get; set; }
        public string DtInclusao { get; set; }

        [Ignore]
        public bool HasInstagram => !string.IsNullOrEmpty(Username);

        [Ignore]
        public bool HasPhoneNumber => !string.IsNullOrEmpty(Number);
    }
}
