/*
 * The platform's answer to where the app keeps a file; Database.db3 lives there.
 */
namespace Zalsatra.Services
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
