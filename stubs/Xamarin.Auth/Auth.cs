/*
 * Stand-in for Xamarin.Auth (a sign-in service, so a plain stand-in). The presenter keeps the
 * authenticator as the open sign-in page until the user signs in or cancels through it; a request
 * signed with the account answers with that account's profile as JSON, and fails while the
 * stand-in phone is offline. Accounts are kept in memory, as the phone's account store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account() { }

        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        static readonly List<KeyValuePair<string, Account>> accounts = new List<KeyValuePair<string, Account>>();

        public static AccountStore Create() => new AccountStore();

        public IEnumerable<Account> FindAccountsForService(string serviceId) => accounts.Where(a => a.Key == serviceId).Select(a => a.Value).ToList();

        public void Save(Account account, string serviceId) => accounts.Add(new KeyValuePair<string, Account>(serviceId, account));

        public void Delete(Account account, string serviceId) => accounts.RemoveAll(a => a.Key == serviceId && a.Value == account);
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) => Message = message;
        public string Message { get; }
    }

    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class OAuth2Authenticator
    {
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
        }

        public string ClientId { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }
        public Uri RedirectUrl { get; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        public void OnSucceeded(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        public void OnCancelled() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        public void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));
    }

    public class Response
    {
        readonly string text;
        public Response(string text) => this.text = text;
        public string GetResponseText() => text;
    }

    public class OAuth2Request
    {
        readonly Account account;

        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            Method = method;
            Url = url;
            this.account = account;
        }

        public string Method { get; }
        public Uri Url { get; }

        /// <summary>The signed-in account's profile.</summary>
        public Task<Response> GetResponseAsync() => StandIn.Phone.Connected
            ? Task.FromResult(new Response(JsonConvert.SerializeObject(account.Properties)))
            : Task.FromException<Response>(new System.Net.Http.HttpRequestException("Sem conexão"));
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>The sign-in page open now, if any.</summary>
        public static OAuth2Authenticator OpenPage { get; private set; }

        public void Login(OAuth2Authenticator authenticator)
        {
            OpenPage = authenticator;
            Console.WriteLine("LOGIN ABERTO: " + authenticator.AuthorizeUrl);
        }

        /// <summary>The user signs in on the open page with this account.</summary>
        public static void SignIn(Account account)
        {
            var page = OpenPage;
            OpenPage = null;
            page.OnSucceeded(account);
        }

        /// <summary>The user closes the open page without signing in.</summary>
        public static void Cancel()
        {
            var page = OpenPage;
            OpenPage = null;
            page.OnCancelled();
        }
    }
}
