/*
 * Calls to the app's backend. Setting: BACKEND_URL (default this machine, http://127.0.0.1:5080/).
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Zalsatra.Services
{
    public class ApiAzureCall
    {
        static readonly HttpClient client = new HttpClient();

        static Uri BaseUrl => new Uri(Environment.GetEnvironmentVariable("BACKEND_URL") ?? "http://127.0.0.1:5080/");

        /// <summary>Sends the Facebook profile of the user who signed in; false when the backend can't be reached.</summary>
        public async Task<bool> SendUserFacebookLogin(string json)
        {
            try
            {
                var response = await client.PostAsync(new Uri(BaseUrl, "api/facebooklogin"), new StringContent(json, Encoding.UTF8, "application/json"));
                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }
}
