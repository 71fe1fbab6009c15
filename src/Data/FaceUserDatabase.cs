/*
 * The Facebook step's single record, in the FaceLogged table of Database.db3.
 */
using System.Threading.Tasks;
using SQLite;
using Zalsatra.Models;

namespace Zalsatra.Data
{
    public class FaceUserDatabase
    {
        readonly SQLiteAsyncConnection database;

        public FaceUserDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            database.CreateTableAsync<FaceLogged>().Wait();
        }

        /// <summary>The record, or null before the user has answered the Facebook step.</summary>
        public Task<FaceLogged> GetFaceLogged() => database.Table<FaceLogged>().FirstOrDefaultAsync();

        public Task<int> InsertFacebookLogged(FaceLogged item) => database.InsertAsync(item);

        public Task<int> UpdateFacebookLogged(FaceLogged item) => database.UpdateAsync(item);
    }
}
