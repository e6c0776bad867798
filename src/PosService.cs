/*
 * Queues GPS fixes in a static list and sends them as JSON to the server on a timer. The reply is
 * a plain "true" or "false" and sets the static isWarning flag. OnStartCommand shows the
 * foreground notification and starts a Timer that runs Post every 5000 ms, the first time after
 * 5000 ms. App must be set before the first tick, because Post reads its SerialNumber. Any failure
 * is printed and the queue is kept for the next tick.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using FendeVex.App;
using Newtonsoft.Json;

namespace FendeVex
{
    /// <summary>
    /// Foreground service that posts the queued GPS positions to the server every 5 seconds; the
    /// server's answer says whether the device is in danger.
    /// </summary>
    [Service]
    public class PosService : Service
    {
        public static bool isWarning;
        public static MainApp App;

        // Fixes come on the UI thread and posting runs on a timer thread, so the queue is locked.
        static readonly List<PathAndValueElement> positions = new List<PathAndValueElement>();
        static readonly HttpClient client = new HttpClient();
        private Timer postTimer;

        public static void AddPosition(long time, double lon, double lat)
        {
            // Unix milliseconds become a UTC ISO time, so 0 gives "1970-01-01T00:00:00.000Z". The
            // altitude is always queued as 0.
            string t = DateTimeOffset.FromUnixTimeMilliseconds(time).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            lock (positions)
                positions.Add(new PathAndValueElement(lon, lat, 0, t));
        }

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var notification = new Notification.Builder(this, "CHANNEL_ID")
                .SetContentTitle("Védtelen")
                .SetContentText("A helyzet küldése fut")
                .SetSmallIcon(Resource.Drawable.icon)
                .Build();
            StartForeground(1, notification);
            postTimer = new Timer(Post, null, 5000, 5000);
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            postTimer?.Dispose();
            base.OnDestroy();
        }

        private async void Post(object state)
        {
            try
            {
                var body = new PathAndValue();
                lock (positions)
                    body.coordinates = positions.ConvertAll(p => new PathAndValueElement(p));
                string server = Environment.GetEnvironmentVariable("DRAROREL_SERVER") ?? "https://drarorel-app.example";
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(server + "/api/position?device=" + Uri.EscapeDataString(App.SerialNumber), content);
                response.EnsureSuccessStatusCode();
                // bool.Parse accepts "true" or "false" in any case, with surrounding spaces. Any
                // other body throws, so both the flag and the queue stay as they were.
                isWarning = bool.Parse(await response.Content.ReadAsStringAsync());
                // Positions leave the queue only once the server has taken them.
                lock (positions)
                    positions.RemoveRange(0, body.coordinates.Count);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }
    }
}
