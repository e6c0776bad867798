// Stand-in for the Android host: the phone's main looper, storage and touch screen, which the
// phone program and the tests use to launch, drive and destroy an activity.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Locations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.Host
{
    /// <summary>The UI thread: runs posted work in order, and awaits in UI code resume on it.</summary>
    public sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e)
                {
                    Handset.Print("FATAL EXCEPTION: " + e);
                    Quit();
                }
            }
        }

        /// <summary>Work posted after Quit is dropped, as on a looper that has quit.</summary>
        public bool Post(Action action)
        {
            try { queue.Add(action); return true; }
            catch (InvalidOperationException) { return false; }
        }

        public void Quit() => queue.CompleteAdding();

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (!Post(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } }))
                throw new InvalidOperationException("the app is no longer running");
            return done.Task.GetAwaiter().GetResult();
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
    }

    public static class Handset
    {
        /// <summary>The phone's storage, where the app's properties are kept.</summary>
        public static string DataDir = Path.Combine(Path.GetTempPath(), "fendevex-phone");
        public static bool LocationGranted = true;
        public static bool HasFlashlight = true;
        public static MainThread Current { get; private set; }
        public static LocationManager Location { get; private set; }
        internal static PromptArguments Prompt;

        public static void Print(string line) => Console.WriteLine(line);

        /// <summary>Starts the app's process: a new UI thread, on which the activity is created.</summary>
        public static T Launch<T>() where T : Activity, new()
        {
            Current = new MainThread();
            Location = new LocationManager(Current);
            return Current.Invoke(() =>
            {
                var activity = new T();
                Android.App.Application.Context = activity;
                activity.OnCreate(null);
                return activity;
            });
        }

        /// <summary>Destroys the activity on its UI thread; then that thread stops.</summary>
        public static void Destroy(Activity activity)
        {
            activity.Looper.Invoke(() => { activity.OnDestroy(); return 0; });
            activity.Looper.Quit();
        }

        public static void Run(Action action) => Current.Invoke(() => { action(); return 0; });

        /// <summary>OK with the text, or "Mégsem" with null, on the open prompt.</summary>
        public static void Answer(string text) => Run(() =>
        {
            var prompt = Prompt;
            Prompt = null;
            prompt?.SetResult(text);
        });

        /// <summary>Taps the view with that x:Name in the shown app's pages.</summary>
        public static void Tap(string name) => Run(() =>
        {
            var view = Pages(Xamarin.Forms.Application.Current)
                .Where(p => NameScope.GetNameScope(p) != null).Select(p => p.FindByName<object>(name)).FirstOrDefault(v => v != null);
            if (view is Switch toggle)
                toggle.IsToggled = !toggle.IsToggled;
            else if (view is IButtonController button)
                button.SendClicked();
            else
                Print("no view named " + name);
        });

        public static IEnumerable<Page> Pages(Xamarin.Forms.Application app) => Elements(app.MainPage).OfType<Page>();

        public static IEnumerable<Element> Elements(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Elements));
    }
}
