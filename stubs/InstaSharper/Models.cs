/*
 * Stand-in for the InstaSharper client's classes and models: the results, the login session,
 * pagination and the users, media, comments and locations the app reads.
 */
using System.Collections.Generic;

namespace InstaSharper.Classes
{
    /// <summary>
    /// Plain value holders for results, the login session, paging and request-delay settings, and
    /// the user, media, comment and location models; the static factories only copy their arguments
    /// into a new object.
    /// </summary>
    public interface IResult<out T>
    {
        bool Succeeded { get; }
        T Value { get; }
        ResultInfo Info { get; }
    }

    public class ResultInfo
    {
        public string Message { get; set; }
    }

    public class Result<T> : IResult<T>
    {
        public bool Succeeded { get; set; }
        public T Value { get; set; }
        public ResultInfo Info { get; set; } = new ResultInfo();
    }

    public enum InstaLoginResult { Success, BadPassword, InvalidUser, TwoFactorRequired, Exception }

    public class UserSessionData
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class PaginationParameters
    {
        public int MaximumPagesToLoad { get; private set; }

        public static PaginationParameters MaxPagesToLoad(int maxPagesToLoad) => new PaginationParameters { MaximumPagesToLoad = maxPagesToLoad };
    }

    public class RequestDelay
    {
        public int MinSeconds { get; private set; }
        public int MaxSeconds { get; private set; }

        public static RequestDelay FromSeconds(int min, int max) => new RequestDelay { MinSeconds = min, MaxSeconds = max };
    }
}

namespace InstaSharper.Classes.Models
{
    public class InstaUserShort
    {
        public long Pk { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string ProfilePicture { get; set; }
        public string ProfilePictureId { get; set; }
        public bool IsPrivate { get; set; }
    }

    public class InstaUser : InstaUserShort
    {
    }

    public class InstaUserInfo
    {
        public long Pk { get; set; }
        public string Username { get; set; }
        public string FullName { get; set; }
        public string ProfilePicUrl { get; set; }
        public long FollowerCount { get; set; }
        public long FollowingCount { get; set; }
        public long MediaCount { get; set; }
    }

    public class InstaUserShortList : List<InstaUserShort>
    {
    }

    public class InstaLikersList : List<InstaUserShort>
    {
    }

    public class InstaComment
    {
        public InstaUserShort User { get; set; }
        public string Text { get; set; }
    }

    public class InstaMedia
    {
        public string Pk { get; set; }
        public string InstaIdentifier { get; set; }
        public InstaUser User { get; set; }
        public int LikesCount { get; set; }
        public List<InstaComment> PreviewComments { get; set; }
    }

    public class InstaMediaList : List<InstaMedia>
    {
    }

    public class InstaLocationShort
    {
        public string ExternalId { get; set; }
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public class InstaLocationShortList : List<InstaLocationShort>
    {
    }

    public class InstaLocationFeed
    {
        public InstaLocationShort Location { get; set; }
        public InstaMediaList Medias { get; set; } = new InstaMediaList();
    }
}
