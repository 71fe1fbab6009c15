/*
 * Shows a user's Instagram web profile inside the app, for phones without the Instagram app.
 */
using Xamarin.Forms;

namespace Zalsatra.Views
{
    public class WVInstaPage : ContentPage
    {
        public WVInstaPage(string username)
        {
            Title = "@" + username;
            Content = new WebView { Source = "https://www.instagram.com/" + username + "/" };
        }
    }
}
