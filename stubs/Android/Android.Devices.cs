// Stand-in for Mono.Android's Android.Locations and Android.Media: the GPS and the sound player.
// Each prints what the device does; the host side (Fix, SetProvider, OutOfService) is the phone's.
using System;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Location
    {
        public long Time { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";
        readonly MainThread looper;
        ILocationListener listener;

        public LocationManager(MainThread looper) => this.looper = looper;

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            // Throws UnauthorizedAccessException, whereas Android throws a SecurityException.
            if (!Handset.LocationGranted)
                throw new UnauthorizedAccessException("ACCESS_FINE_LOCATION is not granted");
            this.listener = listener;
            // The interval and distance are only printed; fixes arrive whenever Fix is called.
            Handset.Print($"gps: updates from {provider} every {minTimeMs} ms, {minDistanceM} m");
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            if (this.listener == listener)
                this.listener = null;
            Handset.Print("gps: updates removed");
        }

        /// <summary>A fix, timed now, to the registered listener.</summary>
        public void Fix(double lon, double lat) => looper.Post(() => listener?.OnLocationChanged(new Location
        {
            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Longitude = lon,
            Latitude = lat,
        }));

        public void SetProvider(bool enabled) => looper.Post(() =>
        {
            if (enabled) listener?.OnProviderEnabled(GpsProvider);
            else listener?.OnProviderDisabled(GpsProvider);
        });

        /// <summary>
        /// Android 10 and later never call OnStatusChanged, but this stub still does.
        /// </summary>
        public void OutOfService() =>
            looper.Post(() => listener?.OnStatusChanged(GpsProvider, Availability.OutOfService, null));
    }
}

namespace Android.Media
{
    public class MediaPlayer
    {
        readonly string name;

        MediaPlayer(string name) => this.name = name;

        public bool Looping { get; set; }
        public bool IsPlaying { get; private set; }

        /// <summary>Names the sound by the raw resource whose id this is.</summary>
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer(
            context.GetType().Assembly.GetTypes().Where(t => t.Name == "Raw")
                .SelectMany(t => t.GetFields()).FirstOrDefault(f => f.GetValue(null) is int id && id == resid)?.Name
            ?? resid.ToString());

        public void Start()
        {
            IsPlaying = true;
            Handset.Print($"sound {name}: playing{(Looping ? ", looping" : "")}");
        }

        public void Stop()
        {
            IsPlaying = false;
            Handset.Print($"sound {name}: stopped");
        }

        public void Release() => Handset.Print($"sound {name}: released");
    }
}
