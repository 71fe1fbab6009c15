/*
 * Signs the user into Instagram through InstaSharper at startup, either automatically with
 * credentials saved in the application properties or through a login popup when none are stored.
 * Login builds the API client and restores a saved session from state.bin if it exists. It calls
 * LoginAsync only when that session is not authenticated, then rewrites the state file and
 * replaces the main page. Failures go through LoginFailed, which shows the form and recreates the
 * popup that the tap handler pushes. The other handler clears the API and opens the tabs without
 * Instagram.
 */
using Zalsatra.Services;
using InstaSharper.API;
using InstaSharper.API.Builder;
using InstaSharper.Classes;
using InstaSharper.Logger;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Zalsatra.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		LoginInstaPage _loginPopup;
		/// <summary>
		/// Static, so it is shared by every LoginPage instance; Login assigns it and
		/// DenieLoginInsta sets it to null.
		/// </summary>
		static IInstaApi _instaApi;
		string usuario;
        string senha;
		ApiAzureCall apiAzurecall = new ApiAzureCall();
		LoadingPage popupPage = new LoadingPage("Carregando...");

		public LoginPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			if (Application.Current.Properties.ContainsKey("Usuario") && Application.Current.Properties.ContainsKey("Senha"))
			{
				usuario = Convert.ToString(Application.Current.Properties["Usuario"]);
                senha = Convert.ToString(Application.Current.Properties["Senha"]);
                // Login runs off the UI thread, so its UI work goes through Device main-thread
                // calls; any exception it throws ends in a generic error alert and the login form.
                Task.Run(async () =>
                {
                    try { await Login(); }
                    catch (Exception) { await LoginFailed("Erro inesperado. Provavelmente falta de conexão. Tente novamente daqui a uns minutos"); }
                });
			}
			else
			{
				pagina.IsVisible = true;
				// On the auto-login path the popup is only created by the failure branches.
				_loginPopup = new LoginInstaPage();
			}
		}

		public async Task Login()
		{
			var userSession = new UserSessionData
			{
				UserName = usuario,
				Password = senha
			};
			// Minimum and maximum are both 2 seconds, so requests are spaced by a fixed 2-second
			// pause.
			var delay = RequestDelay.FromSeconds(2, 2);
			_instaApi = InstaApiBuilder.CreateBuilder()
				.SetUser(userSession)
				.UseLogger(new DebugLogger(LogLevel.Exceptions))
				.SetRequestDelay(delay)
				.Build();

			const string stateFile = "state.bin";
			var fullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), stateFile);
			// A missing or unreadable state file is only logged, and login falls back to the
			// username and password.
			try
			{
				if (File.Exists(fullPath))
				{
					using (var fs = File.OpenRead(fullPath))
					{
						_instaApi.LoadStateDataFromStream(fs);
					}
				}
			}
			catch (Exception exception)
			{
				Console.WriteLine(exception);
			}

			// When the restored session is still valid, the password login is skipped.
			if (!_instaApi.IsUserAuthenticated)
			{
				var logInResult = await _instaApi.LoginAsync();
				if (!logInResult.Succeeded)
				{
					if (logInResult.Value == InstaLoginResult.BadPassword)
					{
						// Only the saved password is removed, so on the next launch the
						// constructor's check fails and the form is shown, while the username
						// stays stored.
						Device.BeginInvokeOnMainThread(async () => {
							await DisplayAlert("Erro", "Usuário ou senha incorretos.", "Ok");
							Application.Current.Properties.Remove("Senha");
							await Application.Current.SavePropertiesAsync();
							pagina.IsVisible = true;
							_loginPopup = new LoginInstaPage();
                            await PopupNavigation.Instance.PushAsync(_loginPopup);
                        });
						return;
					}
					else if (logInResult.Value == InstaLoginResult.TwoFactorRequired)
					{
						await LoginFailed("Autenticação em 2 fatores requerida. Entre no App do Instagram e confirme por favor.");

                        try
						{
							// Tries to open the Instagram app on the user's profile; if that
							// fails, the error is swallowed.
							Device.OpenUri(new Uri("instagram://user?username=" + usuario));
						}
						catch (Exception)
						{
						}
						return;
					}
					else
					{
						await LoginFailed("Entre no Instagram e veja se há alguma verificação por favor.");

						try
						{
							Device.OpenUri(new Uri("instagram://user?username=" + usuario));
						}
						catch (Exception)
						{
						}
						return;
					}
				}
			}

			// This point is reached only with an authenticated session; the stream is rewound so
			// its whole content is copied, and File.Create overwrites the old file.
			var state = _instaApi.GetStateDataAsStream();
			using (var fileStream = File.Create(fullPath))
			{
				state.Seek(0, SeekOrigin.Begin);
				state.CopyTo(fileStream);
			}
			var faceLogged = await App.DatabaseFace.GetFaceLogged();
			Device.BeginInvokeOnMainThread(() =>
			{
				// With no logged-in Facebook record, the user goes to the Facebook login;
				// otherwise straight to the tabs, and both pages get the API.
				Application.Current.MainPage = new NavigationPage(faceLogged == null ? (Page)new LoginPageFacebook(_instaApi) : new TabsPage(_instaApi))
				{
					BarBackgroundColor = Color.FromHex("7bb0df"),
					BarTextColor = Color.White
				};
			});
		}

		/// <summary>
		/// Shows the error on the main thread, then the login form, so the user can try again.
		/// </summary>
		Task LoginFailed(string message) => Device.InvokeOnMainThreadAsync(async () =>
		{
			await DisplayAlert("Erro", message, "OK");
			pagina.IsVisible = true;
			_loginPopup = new LoginInstaPage();
		});

		async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PushAsync(_loginPopup);
		}

		async void DenieLoginInsta(object sender, EventArgs e)
		{
			_instaApi = null;
			Application.Current.MainPage = new NavigationPage(new TabsPage(_instaApi))
			{
				BarBackgroundColor = Color.FromHex("7bb0df"),
				BarTextColor = Color.White
			};
		}
	}
}
