/*
 * Hosts the Xamarin.Forms app as the Android launcher activity, feeds GPS fixes to
 * PosService.AddPosition and starts PosService as a service (a foreground service from Android 8
 * on). A one-second timer polls shared state on a pool thread. If GPS registration failed, it asks
 * the first tab to run AlertGPS. If no serial number is set, it runs CheckSerial once. Whenever
 * PosService.isWarning changes, it calls UpdateWarningStatus. OnDestroy undoes this setup: it
 * stops the service, drops location updates, stops flashing and vibration, and releases the alarm
 * player.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Android.Locations;
using FendeVex.App;
using IdentityModel.Client;
using System.Net.Http;
using System.Threading;
using Xamarin.Forms;
using Android.Content;
using Newtonsoft.Json;
using Xamarin.Forms.Platform.Android;

namespace FendeVex
{
    [Activity(Label = "Védtelen", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity, ILocationListener
    {
        private Intent serviceToStart;
        private LocationManager locationManager;
        private bool lastStatus;
        private bool isActivityResultPending;
        private System.Threading.Timer updateTimer;
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Instance = this;

            // Forms and Essentials must be initialised before MainApp is constructed and loaded.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);

            myApp = new MainApp();
            LoadApplication(myApp);

            CreateNotificationChannel();
            // GPS
            try
            {
                locationManager = (LocationManager)GetSystemService(LocationService);
                // Asks for GPS fixes no more often than every 1000 ms and only after at least 1
                // metre of movement. Any exception here, such as a missing location permission,
                // leaves GPSService false, which the timer then reports.
                locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 1, this);
                myApp.GPSService = true;
            }
            catch { myApp.GPSService = false; }

            // Service
            serviceToStart = new Intent(this, typeof(PosService));
            // From Android 8 (API 26) a background-started service must be started with
            // StartForegroundService, and that service then has to call StartForeground itself.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                StartForegroundService(serviceToStart);
            }
            else
            {
                StartService(serviceToStart);
            }

            PosService.App = myApp;

            // The first tick comes after one second, then one every second, on a thread-pool
            // thread. That is why every UI access in Update goes through RunOnUiThread.
            updateTimer = new System.Threading.Timer(Update, null, 1000, 1000);

        }
        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Notifications meant for this channel must be posted with the same "CHANNEL_ID"
                // id. Re-creating an existing channel on a later OnCreate only updates its name
                // and description.
                var channel = new NotificationChannel("CHANNEL_ID", "DRAROREL Service Channel", NotificationImportance.Default)
                {
                    Description = "Channel for DRAROREL Service"
                };
                var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }
        /// <summary>
        /// While GPS registration has failed, AlertGPS is requested on every tick, and the serial
        /// check is skipped. The warning comparison below runs on every tick either way.
        /// </summary>
        public void Update(Object state)
        {
            if (!myApp.GPSService)
            {
                RunOnUiThread(() =>
                {
                    (myApp.tabs.Children[0] as WebPage).AlertGPS(this);
                });
            }
            else if (string.IsNullOrEmpty(myApp.SerialNumber))
            {
                RunOnUiThread(() =>
                {
                    myApp.SerialNumber = "x";// so that the dialog does not appear more than once
                    (myApp.tabs.Children[0] as WebPage).CheckSerial(this);
                });
            }
            // lastStatus starts false, so nothing is sent until isWarning first turns true. For
            // example, ticks seeing false, false, true, true, false make two UpdateWarningStatus
            // calls.
            if (lastStatus != PosService.isWarning)
            {
                lastStatus = PosService.isWarning;
                RunOnUiThread(() => myApp.UpdateWarningStatus());
                
            }
        }
        /// <summary>
        /// Set in OnCreate and used by the timer callback and by the teardown methods.
        /// </summary>
        private MainApp myApp;
        protected override void OnDestroy()
        {
            StopService(serviceToStart);
            locationManager.RemoveUpdates(this);
            // Blocks until flashing and vibration have stopped, before the activity is torn down.
            // The stop runs off the UI thread, so its awaits do not wait for this blocked thread.
            System.Threading.Tasks.Task.Run(() => myApp.StopFlashingLightAndVibrate()).Wait();
            StopAlarmSound();
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public void OnLocationChanged(Location location)
        {
            // Longitude is passed before latitude, together with the fix time that Android reports
            // in milliseconds since the Unix epoch.
            PosService.AddPosition(location.Time, location.Longitude, location.Latitude);
        }

        public void OnProviderDisabled(string provider)
        {
            // Only logged. GPSService is not changed, so the timer's GPS alert depends only on
            // whether registration succeeded in OnCreate.
            Console.WriteLine("OnProviderDisabled");
        }

        public void OnProviderEnabled(string provider)
        {
            Console.WriteLine("OnProviderEnabled");
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            // out of service – the provider does not expect to be back in service anytime soon
            if (status == Availability.OutOfService)
            {
                // Once removed, no further fixes arrive, because nothing in this class registers
                // for updates again.
                locationManager.RemoveUpdates(this);
            }
        }
        private void StopAlarmSound()
        {
            if (myApp.mediaPlayer != null)
            {
                if (myApp.mediaPlayer.IsPlaying)
                {
                    myApp.mediaPlayer.Stop();
                }
                // Releasing frees the native player, and clearing the field keeps a later call
                // from touching the released instance.
                myApp.mediaPlayer.Release();
                myApp.mediaPlayer = null;
            }
        }
    }
}
