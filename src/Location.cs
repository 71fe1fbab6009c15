/*
 * Mutable, string-only record; latitude and longitude stay as text, so callers must parse them
 * before any numeric use.
 */
namespace Zalsatra.Views
{
    public class Location
    {
        public string idInsta { get; set; }
        public string city { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public string country { get; set; }
        public string nomelocal { get; set; }
        public string bairro { get; set; }
    }
}
