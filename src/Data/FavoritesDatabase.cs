/*
 * The saved favourites, in the Favorites table of Database.db3.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using Zalsatra.Models;

namespace Zalsatra.Data
{
    public class FavoritesDatabase
    {
        readonly SQLiteAsyncConnection database;

        public FavoritesDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            database.CreateTableAsync<Favorites>().Wait();
        }

        public Task<List<Favorites>> GetItemsAsync() => database.Table<Favorites>().ToListAsync();

        /// <summary>True when a favourite with this user name is already saved.</summary>
        public async Task<bool> GetItemAsyncByUsername(string username) =>
            await database.Table<Favorites>().Where(i => i.Username == username).CountAsync() > 0;

        public Task<int> SaveItemAsync(Favorites item) => item.Id != 0 ? database.UpdateAsync(item) : database.InsertAsync(item);

        public Task<int> DeleteItemAsync(Favorites item) => database.DeleteAsync(item);
    }
}
