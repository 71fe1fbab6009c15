/*
 * The Facebook sign-in's settings. ClientId is a placeholder, as the other keys in App.xaml.cs are.
 */
namespace Zalsatra.Services
{
    public static class FaceConstants
    {
        public static string AppName = "Zalsatra";
        public static string ClientId = "YOUR_FACEBOOK_APP_ID";
        public static string Scope = "email,user_birthday,user_events,user_likes,user_gender,user_age_range";
        public static string AuthorizeUrl = "https://www.facebook.com/v3.2/dialog/oauth/";
        public static string RedirectUrl = "https://www.facebook.com/connect/login_success.html";
    }
}
