/*
 * The stand-in phone's address book, as the app reads it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StandIn;
using Zalsatra.Models;
using Zalsatra.Services;

namespace Zalsatra.Linux
{
    public class UserContactsService : IUserContactsService
    {
        public Task<IEnumerable<PhoneContact>> GetAllContacts() =>
            Task.FromResult<IEnumerable<PhoneContact>>(Phone.Contacts.Select(c => new PhoneContact { Name = c.Name, Number = c.Number }).ToList());
    }
}
