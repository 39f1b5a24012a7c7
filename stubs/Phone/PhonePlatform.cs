// Stand-in for Xamarin.Forms' Android platform and for the Android head's start-up: the platform
// services, the system resources, Application.Properties kept in a file, the GPS service, the
// device id and push token, the API address, and DisplayAlert reaching the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mint.Common;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mint.Phone
{
    public class PhonePlatform : IPlatformServices
    {
        readonly UiThread ui;

        public PhonePlatform(UiThread ui) => this.ui = ui;

        /// <summary>
        /// Does what the Android head does before the app starts; MINT_API_URL, MINT_PHONE_DATA.
        /// </summary>
        public static void Init(UiThread ui, string dataFolder, string apiUrl)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            Directory.CreateDirectory(dataFolder);
            Device.PlatformServices = new PhonePlatform(ui);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(Path.Combine(dataFolder, "properties.json")));
            DependencyService.RegisterSingleton<IGpsDependencyService>(new GpsService());
            Xamarin.Essentials.SecureStorage.Folder = Path.Combine(dataFolder, "keystore");

            var idFile = Path.Combine(dataFolder, "device-id");
            if (!File.Exists(idFile))
                File.WriteAllText(idFile, Guid.NewGuid().ToString());
            App.DeviceId = File.ReadAllText(idFile).Trim();
            App.DeviceToken = "phone-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            Services.ServiceCaller.BaseAddress = apiUrl;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;
        /// <summary>
        /// The theme is always Light here, unlike Android, which follows the system's dark mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new PhoneTicker(ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => GetHash(input);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, NamedSize.Title => 24, NamedSize.Header => 20, _ => 14 };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Isolated storage throws here, unlike Android, which hands out the app's isolated store.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The phone stand-in keeps no isolated storage.");

        /// <summary>
        /// The URI is only printed, unlike Android, which starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] opens {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures 100 by 20 here, whatever its content and constraints, unlike
        /// Android, which measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));

        class PhoneTicker : Ticker
        {
            readonly UiThread ui;
            Timer timer;
            readonly System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

            public PhoneTicker(UiThread ui) => this.ui = ui;

            protected override void EnableTimer() =>
                timer = new Timer(_ => ui.Post(__ => SendSignals(watch.ElapsedMilliseconds), null), null, 16, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary, so Device.Styles keys such as BodyStyle find nothing, unlike
        /// Android, which fills them with its text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties in a JSON file, so saved credentials survive a restart.</summary>
    class PropertiesFile : IDeserializer
    {
        readonly string path;

        public PropertiesFile(string path) => this.path = path;

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>The Android head's GPS service: on unless MINT_GPS_OFF is set.</summary>
    class GpsService : IGpsDependencyService
    {
        public bool IsGpsEnable() => string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MINT_GPS_OFF"));

        public void OpenSettings() => Console.WriteLine("[settings] opens the location settings");
    }
}
