// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity) and for
// Xamarin.Essentials' device calls (Platform, Flashlight, Vibration); only the members the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices(Handset.Current);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
        }

        class PlatformServices : IPlatformServices
        {
            readonly MainThread looper;

            public PlatformServices(MainThread looper) => this.looper = looper;

            public bool IsInvokeRequired => !looper.IsCurrent;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light, unlike Xamarin.Forms, which follows the phone's setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => looper.Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => looper.Post(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// A fixed 14 for every named size.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Ticker CreateTicker() => null;
            public string GetHash(string input) => null;
            public string GetMD5Hash(string input) => null;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);
            public IIsolatedStorageFile GetUserStoreForApplication() => null;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            public void OpenUriAction(Uri uri) { }
            public void QuitApplication() { }
        }
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Properties in a file in the phone's storage.</summary>
    public class PropertiesStore : IDeserializer
    {
        static string FilePath => Path.Combine(Handset.DataDir, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<IDictionary<string, object>>(File.ReadAllText(FilePath))
            : new Dictionary<string, object>());

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Handset.DataDir);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        /// <summary>Shows app.MainPage, and answers its pages' alerts and prompts.</summary>
        protected void LoadApplication(Application app)
        {
            foreach (var page in Handset.Pages(app))
                page.IsPlatformEnabled = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                Handset.Print($"alert: {alert.Title}: {alert.Message} [{alert.Cancel}]");
                // Every alert is dismissed at once with false, whereas a phone waits for the
                // user's tap.
                alert.SetResult(false);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, prompt) =>
            {
                Handset.Print($"prompt: {prompt.Title}: {prompt.Message} [{prompt.Accept}/{prompt.Cancel}]");
                // The prompt stays open until Handset.Answer sets its result, as a user's tap
                // would.
                Handset.Prompt = prompt;
            });
        }

        protected internal override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            base.OnDestroy();
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }

        /// <summary>
        /// Empty, so permission requests made through Xamarin.Essentials are not completed here as
        /// they are in a real app.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    /// <summary>On a phone without one (Handset.HasFlashlight false), both calls fail.</summary>
    public static class Flashlight
    {
        public static Task TurnOnAsync() => Toggle("on");

        public static Task TurnOffAsync() => Toggle("off");

        static Task Toggle(string state)
        {
            if (!Handset.HasFlashlight)
                return Task.FromException(new FeatureNotSupportedException());
            Handset.Print("flashlight " + state);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate(double duration) => Handset.Print($"vibrate {duration} ms");

        public static void Cancel() => Handset.Print("vibration cancelled");
    }
}
