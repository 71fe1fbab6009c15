/*
 * Stand-in for the phone that runs the app (a device, so a plain stand-in). It does the
 * platform's part for Xamarin.Forms: a main thread, timers, links, the file behind
 * Application.Properties, alerts and the pages' Appearing/Disappearing, and it prints each page
 * that appears as the plain stand-in for the screen. It also holds the device state that the
 * plugin stand-ins read: network, answers to permission requests, the address book, the GPS
 * position with its locality and an e-mail outbox.
 * Settings: PHONE_FILE (address book and position; default phone.json beside this assembly),
 * PHONE_DATA (the app's data folder; default a folder in the temp folder).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public class PhoneContactEntry
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }

    public class PhonePosition
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Locality { get; set; }
    }

    public class PhoneFile
    {
        public List<PhoneContactEntry> Contacts { get; set; } = new List<PhoneContactEntry>();
        public PhonePosition Position { get; set; }
    }

    public class PhoneEmail
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public static partial class Phone
    {
        public static bool Connected = true;
        public static bool DenyPermissions;
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static readonly HashSet<string> Denied = new HashSet<string>();
        public static List<PhoneContactEntry> Contacts = new List<PhoneContactEntry>();
        public static PhonePosition Position;
        public static string DataFolder;
        /// <summary>Answers for the next alerts with two buttons; when empty the accept button is chosen.</summary>
        public static readonly ConcurrentQueue<bool> Answers = new ConcurrentQueue<bool>();
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> OpenedUris = new List<string>();
        public static readonly List<Exception> Crashes = new List<Exception>();
        public static readonly List<PhoneEmail> Outbox = new List<PhoneEmail>();
        /// <summary>Popups shown over the pages, the top one last.</summary>
        public static readonly List<Page> Overlays = new List<Page>();

        static Thread mainThread;
        static DateTime lastActive;
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly object alertSubscriber = new object();
        static readonly HashSet<Element> hooked = new HashSet<Element>();
        static readonly HashSet<Page> shown = new HashSet<Page>();

        /// <summary>Turns the phone on with the app freshly installed in its data folder.</summary>
        public static void Start(string dataFolder = null)
        {
            DataFolder = dataFolder ?? Environment.GetEnvironmentVariable("PHONE_DATA") ?? Path.Combine(Path.GetTempPath(), "zalsatra-phone");
            Directory.CreateDirectory(DataFolder);
            // The app's own folders on the phone: ApplicationData and LocalApplicationData both lead here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);

            var file = Environment.GetEnvironmentVariable("PHONE_FILE") ?? Path.Combine(AppContext.BaseDirectory, "phone.json");
            var state = JsonConvert.DeserializeObject<PhoneFile>(File.ReadAllText(file));
            Contacts = state.Contacts;
            Position = state.Position;
            Connected = true;
            DenyPermissions = false;
            Granted.Clear();
            Denied.Clear();
            while (Answers.TryDequeue(out _)) { }
            lock (Log) Log.Clear();
            OpenedUris.Clear();
            Crashes.Clear();
            Outbox.Clear();
            Overlays.Clear();
            hooked.Clear();
            shown.Clear();

            if (mainThread == null)
            {
                mainThread = new Thread(MainLoop) { IsBackground = true, Name = "main" };
                mainThread.Start();
                Device.PlatformServices = new PlatformServices();
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
                MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, "Xamarin.SendAlert", OnAlert);
            }
        }

        static void MainLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                lastActive = DateTime.UtcNow;
                // An exception thrown by any queued action is caught, added to Crashes and
                // printed, and the loop goes on with the next action, whereas on a real phone an
                // unhandled exception on the main thread ends the app.
                try { action(); }
                catch (Exception ex)
                {
                    lock (Crashes) Crashes.Add(ex);
                    Say("FALHA NO APP: " + ex);
                }
            }
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        }

        /// <summary>Waits until the main thread has had nothing to do for a while.</summary>
        public static void Settle(int quietMilliseconds = 200)
        {
            while (mainThread != null && (queue.Count > 0 || DateTime.UtcNow - lastActive < TimeSpan.FromMilliseconds(quietMilliseconds)))
                Thread.Sleep(20);
        }

        public static bool OnMainThread => Thread.CurrentThread == mainThread;

        public static void BeginInvoke(Action action) => queue.Add(action);

        /// <summary>Runs on the main thread and waits for it.</summary>
        public static T Run<T>(Func<T> func)
        {
            if (OnMainThread) return func();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new AggregateException(error);
            return result;
        }

        public static void Run(Action action) => Run(() => { action(); return true; });

        /// <summary>Waits until the condition, checked on the main thread, holds.</summary>
        public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("O telefone não chegou ao estado esperado. Tela:\n" + string.Join("\n", LogTail()));
                Thread.Sleep(30);
            }
        }

        /// <summary>Waits until a line holding the text has been printed since the given count of lines.</summary>
        public static void WaitLog(string text, int from = 0) => WaitFor(() => LogTail(from).Any(l => l.Contains(text)));

        public static List<string> LogTail(int from = 0)
        {
            lock (Log) return Log.Skip(from).ToList();
        }

        public static int LogCount { get { lock (Log) return Log.Count; } }

        public static void Say(string text)
        {
            lock (Log) Log.Add(text);
            Console.WriteLine(text);
        }

        /// <summary>The phone's mail app: the message goes to the outbox.</summary>
        public static void SendEmail(PhoneEmail email)
        {
            Outbox.Add(email);
            Say("E-MAIL para " + email.To + " - " + email.Subject + ": " + email.Body);
        }

        static void OnAlert(Page page, AlertArguments args)
        {
            // As on the phone, an alert can only be shown from the main thread.
            if (!OnMainThread) throw new InvalidOperationException("Alerta fora da thread principal: " + args.Message);
            Say("ALERTA " + args.Title + ": " + args.Message + " [" + string.Join("/", new[] { args.Accept, args.Cancel }.Where(b => b != null)) + "]");
            // Nobody taps here: with an Accept button the answer is the next queued value in
            // Answers, or true when the queue is empty, while an alert with no Accept button
            // always yields false.
            var answer = args.Accept != null && (!Answers.TryDequeue(out var queued) || queued);
            if (args.Accept != null) Say("  resposta: " + (answer ? args.Accept : args.Cancel));
            BeginInvoke(() => args.SetResult(answer));
        }

        /// <summary>Shows the app: follows its main page, navigation and tabs, sending the pages' lifecycle as the platform does.</summary>
        public static void Show(Application app)
        {
            app.PageAppearing += (s, page) =>
            {
                page.IsPlatformEnabled = true;
                if (!(page is IPageContainer<Page>)) Print(page);
            };
            app.DescendantAdded += (s, e) => Hook(e.Element);
            app.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) app.MainPage?.SendDisappearing();
            };
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) Appear(app.MainPage);
            };
            Appear(app.MainPage);
        }

        static void Appear(Page page)
        {
            if (page == null) return;
            Hook(page);
            foreach (var element in page.Descendants()) Hook(element);
            page.SendAppearing();
        }

        static void Hook(Element element)
        {
            if (!hooked.Add(element)) return;
            if (element is NavigationPage nav)
            {
                nav.Pushed += (s, e) =>
                {
                    var stack = nav.Navigation.NavigationStack;
                    if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                nav.Popped += (s, e) => { e.Page.SendDisappearing(); nav.CurrentPage?.SendAppearing(); };
                nav.PoppedToRoot += (s, e) =>
                {
                    foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages) popped.SendDisappearing();
                    nav.CurrentPage?.SendAppearing();
                };
            }
            else if (element is TabbedPage tabs)
            {
                tabs.Appearing += (s, e) => shown.Add(tabs);
                tabs.Disappearing += (s, e) => shown.Remove(tabs);
                tabs.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == nameof(TabbedPage.CurrentPage) && shown.Contains(tabs)) tabs.CurrentPage?.SendDisappearing();
                };
                tabs.CurrentPageChanged += (s, e) =>
                {
                    if (shown.Contains(tabs)) tabs.CurrentPage?.SendAppearing();
                };
            }
        }

        /// <summary>Puts a popup over the pages or takes it away, with the lifecycle of a page.</summary>
        public static void Overlay(Page popup, bool show)
        {
            if (show)
            {
                Overlays.Add(popup);
                popup.Parent = Application.Current;
                popup.IsPlatformEnabled = true;
                popup.SendAppearing();
            }
            else
            {
                Overlays.Remove(popup);
                popup.SendDisappearing();
            }
        }

        public static void Print(Page page)
        {
            Say("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"") + " ==");
            if (page.Parent is TabbedPage tabs) Say("   abas: " + string.Join(" | ", tabs.Children.Select(c => c.Title)));
            foreach (var element in Visible(page))
            {
                if (element is Label label && !string.IsNullOrEmpty(label.Text)) Say("   " + label.Text);
                else if (element is Button) Say("   [" + TextOf(element) + "]");
                else if (element is Image && TextOf(element) != null) Say("   (" + TextOf(element) + ")");
                else if (element is InputView input) Say("   <" + Placeholder(input) + ": " + Text(input) + ">");
            }
        }

        public static IEnumerable<ViewCell> Cells(ListView list)
        {
            var items = list.TemplatedItems;
            for (int i = 0; i < items.Count; i++)
                if (items[i] is ViewCell cell) yield return cell;
        }

        static string Placeholder(InputView input) =>
            input is Entry e ? e.Placeholder : input is Editor ed ? ed.Placeholder : input is SearchBar s ? s.Placeholder : "";

        static string Text(InputView input) =>
            input is Entry e ? (e.IsPassword && !string.IsNullOrEmpty(e.Text) ? "••••" : e.Text) : input is Editor ed ? ed.Text : input is SearchBar s ? s.Text : "";

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !OnMainThread;
            /// <summary>
            /// RequestedTheme is fixed at Light in this stub, whereas the real platform reports the
            /// theme the device is currently set to.
            /// </summary>
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// GetHash and GetMD5Hash return the lowercase hex MD5 of the UTF-8 bytes of the input,
            /// so an input such as a cache key maps to a 32-character name.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public void BeginInvokeOnMainThread(Action action) => BeginInvoke(action);
            public Ticker CreateTicker() => new PhoneTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 14 : size == NamedSize.Large ? 22 : 18;
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// This stub ignores the uri and the cancellation token and returns an empty
            /// MemoryStream, whereas the real platform downloads the resource at the uri, so any
            /// remote image or stream comes back with no bytes.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
            public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
            public void OpenUriAction(Uri uri)
            {
                if (uri.Scheme != "http" && uri.Scheme != "https")
                {
                    Say("LINK SEM APP NO TELEFONE: " + uri.OriginalString);
                    throw new InvalidOperationException("Nenhum app do telefone abre " + uri.Scheme + "://");
                }
                OpenedUris.Add(uri.OriginalString);
                Say("LINK ABERTO: " + uri.OriginalString);
            }
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvoke(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }
            public void QuitApplication() { }
            /// <summary>
            /// Every view measures as 40 by 20 here, whatever its content and constraints, whereas
            /// the real platform measures the native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(40, 20));
        }

        class PhoneTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => BeginInvoke(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>The app's own storage (the image cache), in its data folder.</summary>
        class Store : IIsolatedStorageFile
        {
            static string Full(string path) => System.IO.Path.Combine(DataFolder, "store", path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Returns an empty ResourceDictionary, whereas the real Android platform supplies its
            /// system styles, so the built-in Device.Styles keys resolve to nothing here.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Keeps Application.Properties in a file in the app's data folder.</summary>
        class PropertiesFile : IDeserializer
        {
            static string Path => System.IO.Path.Combine(DataFolder, "properties.json");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                // Stored as JSON through Newtonsoft, not as Xamarin.Forms' own property store, so
                // values read back keep JSON types: an int saved in Application.Properties comes
                // back as a long, and nested objects come back as JObject, so a direct cast to the
                // saved type can fail after a restart.
                IDictionary<string, object> properties = File.Exists(Path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path))
                    : new Dictionary<string, object>();
                return Task.FromResult(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                File.WriteAllText(Path, JsonConvert.SerializeObject(properties));
                return Task.CompletedTask;
            }
        }
    }
}
