// Stand-in for Mono.Android's Android.App: activities, services, notifications and the
// attributes that the app's classes carry; only the members that the app calls.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Android.App
{
    public class Activity : Context
    {
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }

        protected internal virtual void OnDestroy() { }

        public void RunOnUiThread(Action action) => Looper.Post(action);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        /// <summary>
        /// Prints a line that the tests wait for. Android's Service.OnDestroy does nothing.
        /// </summary>
        public virtual void OnDestroy() => Handset.Print($"service {GetType().Name} stopped");

        public void StartForeground(int id, Notification notification) =>
            Handset.Print($"notification {id} on {notification.ChannelId}: {notification.Title}: {notification.Text}");
    }

    public enum StartCommandResult { Sticky = 1 }

    public enum StartCommandFlags { }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
    }

    public class NotificationManager
    {
        public void CreateNotificationChannel(NotificationChannel channel) =>
            Handset.Print($"notification channel {channel.Id}: {channel.Name}");
    }

    public class Notification
    {
        public string ChannelId, Title, Text;

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) => notification.ChannelId = channelId;

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }

            public Builder SetContentText(string text) { notification.Text = text; return this; }

            /// <summary>
            /// The icon is ignored here, whereas Android's builder stores it.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Notification Build() => notification;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }
}

namespace Android.Content
{
    using Android.App;

    public class Context
    {
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly NotificationManager notifications = new NotificationManager();

        /// <summary>The UI thread of the app's process that made this context.</summary>
        internal MainThread Looper = Handset.Current;

        public object GetSystemService(string name) =>
            name == LocationService ? Handset.Location : name == NotificationService ? notifications : null;

        /// <summary>
        /// Only starts the service. Android also expects StartForeground to follow within a few
        /// seconds.
        /// </summary>
        public void StartForegroundService(Intent intent) => StartService(intent);

        /// <summary>Creates the service and posts its OnCreate and OnStartCommand to the UI thread.</summary>
        public void StartService(Intent intent)
        {
            // Makes a new instance and runs OnCreate on every start. Android keeps one running
            // instance and calls only OnStartCommand again.
            var service = (Service)Activator.CreateInstance(intent.Type);
            lock (services)
                services[intent.Type] = service;
            Looper.Post(() =>
            {
                service.OnCreate();
                service.OnStartCommand(intent, 0, 1);
            });
        }

        public void StopService(Intent intent)
        {
            Service service;
            lock (services)
                if (!services.Remove(intent.Type, out service))
                    return;
            // Runs OnDestroy at once on the caller's thread, whereas Android runs it later on the
            // main thread.
            service.OnDestroy();
        }
    }

    public class Intent
    {
        public Intent(Context context, Type type) => Type = type;

        public Type Type { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.OS
{
    public class Bundle { }

    public interface IBinder { }

    public enum BuildVersionCodes { O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API 33.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
