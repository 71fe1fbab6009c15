/*
 * A contact from the phone's address book.
 */
namespace Zalsatra.Models
{
    public class PhoneContact
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }
}
