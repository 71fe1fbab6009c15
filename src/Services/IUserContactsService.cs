/*
 * The platform's address book.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalsatra.Models;

namespace Zalsatra.Services
{
    public interface IUserContactsService
    {
        /// <summary>
        /// Each contact carries a name and a number, and callers await the whole list.
        /// </summary>
        Task<IEnumerable<PhoneContact>> GetAllContacts();
    }
}
