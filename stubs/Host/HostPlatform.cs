// Stand-in for the Android platform of Xamarin.Forms, which can't run here (no Android workload is
// served). It does the host's part and no more: Device.PlatformServices with a main-thread loop and
// its SynchronizationContext, timers, a ticker whose SystemEnabled is false (animations end at
// once), runtime platform Android on a phone; system resources; pages marked IsPlatformEnabled, and
// each alert printed and answered. An exception that reaches the loop ends the program with its
// message, as on a phone. It points the app's web API requests and mail at the stand-ins of
// stubs/Server, and trusts the certificate the mail server made. Settings (environment):
// PRIVALOR_API_URL, PRIVALOR_SMTP_PORT and PRIVALOR_SMTP_CERT, as for stubs/Server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using PrivaLor;
using PrivaLor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class HostPlatform : IPlatformServices
    {
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread mainThread;

        HostPlatform()
        {
            mainThread = new Thread(RunLoop) { IsBackground = true, Name = "main" };
            mainThread.Start();
        }

        public static HostPlatform Current { get; private set; }

        /// <summary>The proxy that takes the app's requests for the web API to its stand-in.</summary>
        public static WebProxy ApiProxy { get; } = new WebProxy(Setting("PRIVALOR_API_URL", "http://127.0.0.1:5080"));

        /// <summary>Each alert shown, as "title: message".</summary>
        public List<string> Alerts { get; } = new List<string>();

        public static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        /// <summary>Sets the platform up once, then creates an app on the main thread and sends it start.</summary>
        public static App Start()
        {
            if (Current == null)
            {
                HttpClient.DefaultProxy = ApiProxy;
                Settings.SmtpHost = "127.0.0.1";
                Settings.SmtpPort = int.Parse(Setting("PRIVALOR_SMTP_PORT", "5025"));
                ServicePointManager.ServerCertificateValidationCallback = TrustMailServer;
                Current = new HostPlatform();
                Device.PlatformServices = Current;
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(Current, Page.AlertSignalName, (page, alert) =>
                {
                    lock (Current.Alerts)
                    {
                        Current.Alerts.Add(alert.Title + ": " + alert.Message);
                    }
                    Console.WriteLine("Alert: " + alert.Title + ": " + alert.Message + " [" + (alert.Accept ?? alert.Cancel) + "]");
                    alert.SetResult(true);
                });
            }
            return Current.Invoke(() =>
            {
                App app = new App();
                app.ModalPushed += (sender, e) => EnablePages(e.Modal);
                EnablePages(app.MainPage);
                app.SendStart();
                return app;
            });
        }

        /// <summary>Runs the function on the main thread and returns its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (!IsInvokeRequired)
            {
                return function();
            }
            Task<T> task = new Task<T>(function);
            work.Add(() => task.RunSynchronously());
            return task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>Trusts what the system trusts, and the certificate that the mail server stand-in made.</summary>
        static bool TrustMailServer(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) =>
            errors == SslPolicyErrors.None || certificate.GetCertHashString() == X509CertificateLoader.LoadCertificateFromFile(
                Setting("PRIVALOR_SMTP_CERT", Path.Combine(Path.GetTempPath(), "privalor-smtp.cer"))).GetCertHashString();

        static void EnablePages(Element element)
        {
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                EnablePages(child);
            }
        }

        void RunLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            foreach (Action action in work.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("The app stopped: " + e);
                    Environment.Exit(1);
                }
            }
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => work.Add(action);

        public Ticker CreateTicker() => new HostTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            new double[] { 14, 10, 12, 16, 20, 16, 20, 24, 18, 12 }[(int)size];

        public Color GetNamedColor(string name) => Color.Default;

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Task.Run(async () =>
        {
            do
            {
                await Task.Delay(interval);
            }
            while (Invoke(callback));
        });

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public void QuitApplication() => Environment.Exit(0);

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => new UserStore();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        class MainThreadContext : SynchronizationContext
        {
            readonly HostPlatform platform;

            public MainThreadContext(HostPlatform platform) => this.platform = platform;

            public override void Post(SendOrPostCallback callback, object state) => platform.BeginInvokeOnMainThread(() => callback(state));

            public override void Send(SendOrPostCallback callback, object state) => platform.Invoke(() => callback(state));
        }

        class HostTicker : Ticker
        {
            public override bool SystemEnabled => false;

            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }

        /// <summary>The app's own storage (Xamarin.Forms keeps its image cache there), in a temporary folder.</summary>
        class UserStore : IIsolatedStorageFile
        {
            static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "privalor-store")).FullName;

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(Root, path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(Root, path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(Root, path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Path.Combine(Root, path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Path.Combine(Root, path), mode, access, share));
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
