/*
 * Stand-in for the InstaSharper client: Instagram's servers can't be had, so the client works on
 * a small network held in a JSON file (users, locations and media, newest first). Every answer is
 * computed from that network, and likes and comments are recorded in it for the rest of the run,
 * each with a line printed. While the stand-in phone is offline every request fails.
 * Setting: INSTAGRAM_NETWORK (the file; default network.json beside this assembly).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InstaSharper.Classes;
using InstaSharper.Classes.Models;
using Newtonsoft.Json;

namespace InstaSharper.Logger
{
    public enum LogLevel { None, Exceptions, Info, Request, Response, All }

    public interface IInstaLogger { }

    public class DebugLogger : IInstaLogger
    {
        public DebugLogger(LogLevel level) => Level = level;
        public LogLevel Level { get; }
    }
}

namespace InstaSharper
{
    public class NetworkUser
    {
        public long Pk { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Picture { get; set; }
        public string Password { get; set; }
        public bool Private { get; set; }
        public bool TwoFactor { get; set; }
        public List<long> Following { get; set; } = new List<long>();
    }

    public class NetworkLocation
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class NetworkComment
    {
        public long Author { get; set; }
        public string Text { get; set; }
    }

    public class NetworkMedia
    {
        public string Pk { get; set; }
        public long Owner { get; set; }
        public long? Location { get; set; }
        public List<long> Likers { get; set; } = new List<long>();
        public List<NetworkComment> Comments { get; set; } = new List<NetworkComment>();
    }

    /// <summary>The network the client talks to; one for the whole run.</summary>
    public class Network
    {
        public List<NetworkUser> Users { get; set; } = new List<NetworkUser>();
        public List<NetworkLocation> Locations { get; set; } = new List<NetworkLocation>();
        public List<NetworkMedia> Media { get; set; } = new List<NetworkMedia>();

        public static Network Current { get; private set; }

        public static Network Load(string file = null)
        {
            file = file ?? Environment.GetEnvironmentVariable("INSTAGRAM_NETWORK") ?? Path.Combine(AppContext.BaseDirectory, "network.json");
            return Current = JsonConvert.DeserializeObject<Network>(File.ReadAllText(file));
        }

        public NetworkUser User(string userName) => Users.FirstOrDefault(u => u.UserName == userName);
        public NetworkUser User(long pk) => Users.FirstOrDefault(u => u.Pk == pk);
        public NetworkMedia FindMedia(string id) => Media.FirstOrDefault(m => m.Pk == id.Split('_')[0]);
    }
}

namespace InstaSharper.API
{
    public interface IInstaApi
    {
        bool IsUserAuthenticated { get; }
        Task<IResult<InstaLoginResult>> LoginAsync();
        Stream GetStateDataAsStream();
        void LoadStateDataFromStream(Stream stream);
        Task<IResult<InstaUser>> GetUserAsync(string username);
        Task<IResult<InstaUserInfo>> GetUserInfoByUsernameAsync(string username);
        Task<IResult<InstaUserShortList>> GetUserFollowingAsync(string username, PaginationParameters paginationParameters, string searchQuery = "");
        Task<IResult<InstaMediaList>> GetUserMediaAsync(string username, PaginationParameters paginationParameters);
        Task<IResult<bool>> LikeMediaAsync(string mediaId);
        Task<IResult<InstaComment>> CommentMediaAsync(string mediaId, string text);
        Task<IResult<InstaLikersList>> GetMediaLikersAsync(string mediaId);
        Task<IResult<InstaLocationShortList>> SearchLocation(double latitude, double longitude, string query);
        Task<IResult<InstaLocationFeed>> GetLocationFeed(long locationId, PaginationParameters paginationParameters);
    }

    class InstaApi : IInstaApi
    {
        /// <summary>Items in one page of any list.</summary>
        const int PageSize = 5;
        /// <summary>How far from a point a location still counts as near it.</summary>
        const double NearKm = 20;

        readonly UserSessionData session;
        readonly Network network;
        NetworkUser current;

        public InstaApi(UserSessionData session, Network network)
        {
            this.session = session;
            this.network = network;
        }

        public bool IsUserAuthenticated => current != null;

        static Task<IResult<T>> Ok<T>(T value) => Task.FromResult<IResult<T>>(new Result<T> { Succeeded = true, Value = value });

        static Task<IResult<T>> Fail<T>(string message, T value = default(T)) =>
            Task.FromResult<IResult<T>>(new Result<T> { Succeeded = false, Value = value, Info = new ResultInfo { Message = message } });

        public Task<IResult<InstaLoginResult>> LoginAsync()
        {
            // Login is decided from the network file and no request is sent. A missing user, a
            // wrong password or a TwoFactor flag each fail at once, whereas the real client gets
            // these answers from Instagram's server.
            if (!StandIn.Phone.Connected) return Fail("Sem conexão", InstaLoginResult.Exception);
            var user = network.User(session.UserName ?? "");
            if (user == null) return Fail("Usuário não encontrado", InstaLoginResult.InvalidUser);
            if (user.Password != session.Password) return Fail("Senha incorreta", InstaLoginResult.BadPassword);
            if (user.TwoFactor) return Fail("Verificação em duas etapas", InstaLoginResult.TwoFactorRequired);
            current = user;
            return Ok(InstaLoginResult.Success);
        }

        class State
        {
            public string UserName { get; set; }
            public bool IsAuthenticated { get; set; }
        }

        /// <summary>The signed-in session, never the password.</summary>
        public Stream GetStateDataAsStream()
        {
            var state = new State { UserName = current?.UserName ?? session.UserName, IsAuthenticated = current != null };
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(state)));
        }

        public void LoadStateDataFromStream(Stream stream)
        {
            var state = JsonConvert.DeserializeObject<State>(new StreamReader(stream).ReadToEnd());
            session.UserName = state.UserName;
            current = state.IsAuthenticated ? network.User(state.UserName ?? "") : null;
        }

        bool CanSee(NetworkUser owner) => !owner.Private || owner.Pk == current.Pk || current.Following.Contains(owner.Pk);

        static InstaUser ToUser(NetworkUser user) => new InstaUser
        {
            Pk = user.Pk,
            UserName = user.UserName,
            FullName = user.FullName,
            ProfilePicture = user.Picture,
            ProfilePictureId = user.Pk + "_picture",
            IsPrivate = user.Private
        };

        InstaMedia ToMedia(NetworkMedia media) => new InstaMedia
        {
            Pk = media.Pk,
            InstaIdentifier = media.Pk + "_" + media.Owner,
            User = ToUser(network.User(media.Owner)),
            LikesCount = media.Likers.Count,
            PreviewComments = media.Comments.Count == 0 ? null
                : media.Comments.Select(c => new InstaComment { User = ToUser(network.User(c.Author)), Text = c.Text }).ToList()
        };

        /// <summary>Runs a call against the network for the signed-in user, one call at a time.</summary>
        Task<IResult<T>> Call<T>(Func<Task<IResult<T>>> call)
        {
            if (!StandIn.Phone.Connected) return Fail<T>("Sem conexão");
            if (current == null) return Fail<T>("Login necessário");
            lock (network) return call();
        }

        public Task<IResult<InstaUser>> GetUserAsync(string username) => Call(() =>
        {
            var user = network.User(username ?? "");
            return user == null ? Fail<InstaUser>("Usuário não encontrado") : Ok(ToUser(user));
        });

        public Task<IResult<InstaUserInfo>> GetUserInfoByUsernameAsync(string username) => Call(() =>
        {
            var user = network.User(username ?? "");
            if (user == null) return Fail<InstaUserInfo>("Usuário não encontrado");
            return Ok(new InstaUserInfo
            {
                Pk = user.Pk,
                Username = user.UserName,
                FullName = user.FullName,
                ProfilePicUrl = user.Picture,
                FollowerCount = network.Users.Count(u => u.Following.Contains(user.Pk)),
                FollowingCount = user.Following.Count,
                MediaCount = network.Media.Count(m => m.Owner == user.Pk)
            });
        });

        public Task<IResult<InstaUserShortList>> GetUserFollowingAsync(string username, PaginationParameters paginationParameters, string searchQuery = "") => Call(() =>
        {
            var user = network.User(username ?? "");
            if (user == null || !CanSee(user)) return Fail<InstaUserShortList>("Usuário privado ou não encontrado");
            var list = new InstaUserShortList();
            list.AddRange(user.Following.Select(network.User)
                .Where(u => string.IsNullOrEmpty(searchQuery) || u.UserName.Contains(searchQuery) || u.FullName.Contains(searchQuery))
                .Take(paginationParameters.MaximumPagesToLoad * PageSize)
                .Select(ToUser));
            return Ok(list);
        });

        public Task<IResult<InstaMediaList>> GetUserMediaAsync(string username, PaginationParameters paginationParameters) => Call(() =>
        {
            var user = network.User(username ?? "");
            if (user == null || !CanSee(user)) return Fail<InstaMediaList>("Usuário privado ou não encontrado");
            var list = new InstaMediaList();
            list.AddRange(network.Media.Where(m => m.Owner == user.Pk).Take(paginationParameters.MaximumPagesToLoad * PageSize).Select(ToMedia));
            return Ok(list);
        });

        NetworkMedia Visible(string mediaId)
        {
            var media = network.FindMedia(mediaId ?? "");
            return media != null && CanSee(network.User(media.Owner)) ? media : null;
        }

        public Task<IResult<bool>> LikeMediaAsync(string mediaId) => Call(() =>
        {
            var media = Visible(mediaId);
            if (media == null) return Fail<bool>("Mídia não encontrada ou privada");
            if (!media.Likers.Contains(current.Pk)) media.Likers.Add(current.Pk);
            Console.WriteLine("INSTAGRAM " + current.UserName + " curtiu " + media.Pk + " de " + network.User(media.Owner).UserName);
            return Ok(true);
        });

        public Task<IResult<InstaComment>> CommentMediaAsync(string mediaId, string text) => Call(() =>
        {
            var media = Visible(mediaId);
            if (media == null) return Fail<InstaComment>("Mídia não encontrada ou privada");
            media.Comments.Add(new NetworkComment { Author = current.Pk, Text = text });
            Console.WriteLine("INSTAGRAM " + current.UserName + " comentou " + media.Pk + " de " + network.User(media.Owner).UserName + ": " + text);
            return Ok(new InstaComment { User = ToUser(current), Text = text });
        });

        public Task<IResult<InstaLikersList>> GetMediaLikersAsync(string mediaId) => Call(() =>
        {
            var media = Visible(mediaId);
            if (media == null) return Fail<InstaLikersList>("Mídia não encontrada ou privada");
            var list = new InstaLikersList();
            list.AddRange(media.Likers.Select(pk => ToUser(network.User(pk))));
            return Ok(list);
        });

        /// <summary>Great-circle distance in kilometres.</summary>
        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double rad(double degrees) => degrees * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Sqrt(a));
        }

        /// <summary>
        /// Here locations match by case-insensitive name within a fixed 20 km radius, nearest
        /// first. The real client returns whatever Instagram's location search answers.
        /// </summary>
        public Task<IResult<InstaLocationShortList>> SearchLocation(double latitude, double longitude, string query) => Call(() =>
        {
            var list = new InstaLocationShortList();
            list.AddRange(network.Locations
                .Where(l => string.IsNullOrEmpty(query) || l.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(l => new { Location = l, Km = Distance(latitude, longitude, l.Latitude, l.Longitude) })
                .Where(l => l.Km <= NearKm)
                .OrderBy(l => l.Km)
                .Select(l => new InstaLocationShort { ExternalId = l.Location.Id.ToString(), Name = l.Location.Name, Lat = l.Location.Latitude, Lng = l.Location.Longitude }));
            return Ok(list);
        });

        public Task<IResult<InstaLocationFeed>> GetLocationFeed(long locationId, PaginationParameters paginationParameters) => Call(() =>
        {
            var location = network.Locations.FirstOrDefault(l => l.Id == locationId);
            if (location == null) return Fail<InstaLocationFeed>("Local não encontrado");
            var feed = new InstaLocationFeed
            {
                Location = new InstaLocationShort { ExternalId = location.Id.ToString(), Name = location.Name, Lat = location.Latitude, Lng = location.Longitude }
            };
            feed.Medias.AddRange(network.Media.Where(m => m.Location == locationId && !network.User(m.Owner).Private)
                .Take(paginationParameters.MaximumPagesToLoad * PageSize).Select(ToMedia));
            return Ok(feed);
        });
    }
}

namespace InstaSharper.API.Builder
{
    using InstaSharper.API;
    using InstaSharper.Logger;

    public class InstaApiBuilder
    {
        UserSessionData user;

        /// <summary>
        /// The logger is only stored. Build never passes it to the client, so nothing is logged,
        /// unlike InstaSharper, which logs requests and responses at the logger's level.
        /// </summary>
        public IInstaLogger Logger { get; private set; }
        /// <summary>Kept, not slept: the stand-in network answers at once.</summary>
        public RequestDelay Delay { get; private set; }

        public static InstaApiBuilder CreateBuilder() => new InstaApiBuilder();

        public InstaApiBuilder SetUser(UserSessionData user)
        {
            this.user = user;
            return this;
        }

        public InstaApiBuilder UseLogger(IInstaLogger logger)
        {
            Logger = logger;
            return this;
        }

        public InstaApiBuilder SetRequestDelay(RequestDelay delay)
        {
            Delay = delay;
            return this;
        }

        public IInstaApi Build() => new InstaApi(user ?? new UserSessionData(), Network.Current ?? Network.Load());
    }
}
