/*
 * The three WhatsApp message templates, in the whatsMessages table of Database.db3. An empty
 * table gets three templates, since the pages read items 0 to 2.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using Zalsatra.Models;

namespace Zalsatra.Data
{
    /// <summary>
    /// Seeding only when the count is 0 keeps a later start from adding three more templates. The
    /// .Result and .Wait() calls block the constructor until the count and the insert finish, so
    /// GetItemsAsync called right after construction already sees the three rows.
    /// </summary>
    public class WhatsDatabase
    {
        readonly SQLiteAsyncConnection database;

        public WhatsDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            database.CreateTableAsync<whatsMessages>().Wait();
            if (database.Table<whatsMessages>().CountAsync().Result == 0)
            {
                database.InsertAllAsync(new[]
                {
                    new whatsMessages { message = "Oi, tudo bem? Vi sua foto e não resisti em te mandar uma mensagem." },
                    new whatsMessages { message = "Bom dia! Passando para desejar um ótimo dia para você." },
                    new whatsMessages { message = "Que tal tomarmos um café essa semana?" }
                }).Wait();
            }
        }

        public Task<List<whatsMessages>> GetItemsAsync() => database.Table<whatsMessages>().ToListAsync();

        /// <summary>
        /// sqlite-net sets Id when a row is inserted, so Id 0 means not yet stored and gets an
        /// insert, for example a fourth template added after the seeded three. An edited template
        /// keeps its Id and is updated in place.
        /// </summary>
        public Task<int> SaveItemAsync(whatsMessages item) => item.Id != 0 ? database.UpdateAsync(item) : database.InsertAsync(item);
    }
}
