/*
 * Drives the whole app through the Android and Xamarin classes of the stubs folder and checks what
 * it did by polling the captured console text. The constructor sends Console output to a
 * synchronized StringWriter and resets the shared static settings, and Dispose destroys any
 * activity still open before restoring the console. A test that looks only at what happens after
 * some point takes Printed().Length first and passes it as the from offset to Expect or Count. The
 * nested Server receives PosService's posts and replies from a scripted list, so a test can
 * control the warning flag through the network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using FendeVex.App;
using Xamarin.Forms;
using Xunit;

namespace FendeVex.Tests
{
    /// <summary>
    /// Each test launches MainActivity through the Android stand-in, as the phone does, and reads
    /// what the device did from the lines that the stand-in prints. The app keeps static state,
    /// so all tests stand in this one class and run one after another.
    /// </summary>
    public class JobTests : IDisposable
    {
        readonly TextWriter console = Console.Out;
        readonly StringWriter printed = new StringWriter();
        readonly TextWriter output;
        readonly List<MainActivity> running = new List<MainActivity>();

        public JobTests()
        {
            // The UI thread, the timer threads and the service all print, so writes to the buffer
            // go through one synchronized writer.
            output = TextWriter.Synchronized(printed);
            Console.SetOut(output);
            PosService.isWarning = false;
            Handset.LocationGranted = true;
            Handset.HasFlashlight = true;
            // A fresh data directory per test means no identifier saved by an earlier test is
            // restored.
            Handset.DataDir = Directory.CreateTempSubdirectory().FullName;
            // No server listens there, so every post fails and leaves the warning as the test sets it.
            Environment.SetEnvironmentVariable("DRAROREL_SERVER", "http://127.0.0.1:9");
        }

        public void Dispose()
        {
            // Close removes from running, so the loop walks a copy.
            foreach (var activity in running.ToList())
                Close(activity);
            Console.SetOut(console);
        }

        MainApp Launch()
        {
            running.Add(Handset.Launch<MainActivity>());
            return MainApp.Instance;
        }

        void Close(MainActivity activity)
        {
            running.Remove(activity);
            Handset.Destroy(activity);
        }

        string Printed(int from = 0)
        {
            // The synchronized writer locks on itself, so this lock keeps a write from landing
            // halfway through the read.
            lock (output)
                return printed.ToString().Substring(from);
        }

        /// <summary>
        /// Escaping makes the text match literally. Matches do not overlap, so "aa" in "aaa" counts
        /// once.
        /// </summary>
        int Count(string text, int from = 0) => Regex.Matches(Printed(from), Regex.Escape(text)).Count;

        static bool WaitFor(Func<bool> check, int ms = 3000)
        {
            // Polls every 50 ms until the deadline. The final check after the loop still counts a
            // condition that turns true right at the end.
            for (var until = DateTime.Now.AddMilliseconds(ms); DateTime.Now < until; Thread.Sleep(50))
                if (check())
                    return true;
            return check();
        }

        void Expect(string text, int from = 0, int ms = 3000) =>
            Assert.True(WaitFor(() => Printed(from).Contains(text), ms), $"no \"{text}\" in:\n{Printed(from)}");

        /// <summary>The app's server on 127.0.0.1: keeps each post as "device body" and answers in turn.</summary>
        sealed class Server : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<string> Posts = new List<string>();

            public Server(params string[] answers)
            {
                // Port 0 lets the system pick a free port. The probe is stopped so that
                // HttpListener can bind the same port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
                probe.Stop();
                listener.Prefixes.Add(url + "/");
                listener.Start();
                // PosService reads this variable on every tick, so posts made after this line come
                // here instead of to the unreachable port set in the constructor.
                Environment.SetEnvironmentVariable("DRAROREL_SERVER", url);
                Task.Run(() =>
                {
                    for (int n = 0; ; n++)
                    {
                        var context = listener.GetContext();
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        lock (Posts)
                            Posts.Add(context.Request.QueryString["device"] + " " + body);
                        // The last answer repeats. With answers (null, "true", "true"), request 0
                        // gets a 500, and request 1 and every later one get "true".
                        var answer = answers[Math.Min(n, answers.Length - 1)];
                        // A null answer is a server error.
                        context.Response.StatusCode = answer == null ? 500 : 200;
                        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer ?? ""));
                        context.Response.Close();
                    }
                });
            }

            /// <summary>
            /// Waits up to 7000 ms because posts come every 5000 ms. On timeout it returns null.
            /// </summary>
            public string Post(int n) => WaitFor(() => Posts.Count > n, 7000) ? Posts[n] : null;

            /// <summary>
            /// Closing the listener makes GetContext fail, which ends the loop in the background
            /// task.
            /// </summary>
            public void Dispose() => listener.Close();
        }

        [Fact]
        public void Start_shows_the_tabs_and_runs_the_service_and_gps()
        {
            var app = Launch();

            Assert.Equal(new[] { "Védtelen", "Beállítások", "Teszt" }, app.tabs.Children.Select(p => p.Title));
            var web = (WebView)((WebPage)app.tabs.Children[0]).Content;
            Assert.Equal("https://drarorel-app.example", ((UrlWebViewSource)web.Source).Url);
            Assert.IsType<WarningSettingsPage>(app.tabs.Children[1]);
            Assert.True(app.GPSService);
            Expect("notification channel CHANNEL_ID");
            Expect("gps: updates from gps every 1000 ms, 1 m");
            Expect("notification 1 on CHANNEL_ID: Védtelen");
            // The first tick of Update asks for the identifier.
            Expect("prompt: Készülék azonosító");
        }

        [Fact]
        public void Without_location_permission_the_alert_shows_once()
        {
            Handset.LocationGranted = false;
            var app = Launch();
            // Gives the app several seconds, so a repeated alert or a prompt would have time to
            // print.
            Thread.Sleep(3500);

            Assert.False(app.GPSService);
            Assert.Equal(1, Count("alert: Engedélyek"));
            Assert.Equal(0, Count("prompt:"));
        }

        [Fact]
        public void Identifier_answer_is_saved_and_restored_and_a_cancel_asks_no_more()
        {
            Launch();
            Expect("prompt: Készülék azonosító");
            Handset.Answer("DEV-7");
            // Closing and relaunching with the same data directory tests that the answer was
            // written to properties.json and read back.
            Close(running[0]);

            var app = Launch();
            Thread.Sleep(2500);
            Assert.Equal("DEV-7", app.SerialNumber);
            Assert.Equal(1, Count("prompt:"));
            Close(running[0]);

            // An empty directory means nothing is restored, so the prompt must show again.
            Handset.DataDir = Directory.CreateTempSubdirectory().FullName;
            int from = Printed().Length;
            app = Launch();
            Expect("prompt: Készülék azonosító", from);
            Handset.Answer(null);
            Thread.Sleep(2500);
            Assert.Equal(1, Count("prompt:", from));
            Assert.Equal(0, Count("FATAL"));
            Assert.Equal("x", app.SerialNumber);
        }

        [Fact]
        public void Fixes_are_posted_until_the_server_takes_them_and_its_answer_sets_the_warning()
        {
            // Post 0 gets a 500, post 1 gets "true", which sets the warning and removes the fix,
            // and post 2 therefore carries no coordinates.
            using var server = new Server(null, "true", "true");
            Launch();
            Expect("prompt: Készülék azonosító");
            Handset.Answer("DEV-4");
            Handset.Location.Fix(19.04, 47.49);

            // The server fails the first post: the fix stays queued and the warning unchanged.
            var post = server.Post(0);
            Assert.StartsWith("DEV-4 {", post);
            // The alt of 0.0 comes from the altitude that AddPosition always queues, and the time
            // has millisecond precision with a Z suffix.
            Assert.Matches(@"\{""lon"":19\.04,""lat"":47\.49,""alt"":0\.0,""time"":""\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{3}Z""\}", post);
            Assert.False(PosService.isWarning);

            Assert.Contains("\"lon\":19.04", server.Post(1));
            Assert.True(WaitFor(() => PosService.isWarning));
            Assert.Contains("\"coordinates\":[]", server.Post(2));
        }

        [Fact]
        public void Warning_flashes_vibrates_and_sounds_until_it_clears()
        {
            var app = Launch();
            // Setting the flag directly stands in for a server reply, because posts in this test
            // fail and leave it unchanged.
            PosService.isWarning = true;

            Expect("sound alertsound: playing, looping");
            Expect("flashlight on");
            Expect("flashlight off");
            Expect("vibrate 450 ms");
            Assert.Equal(Color.Red, app.tabs.BarBackgroundColor);

            int from = Printed().Length;
            PosService.isWarning = false;
            Expect("vibration cancelled", from);
            Expect("sound alertsound: stopped", from);
            Expect("sound alertsound: released", from);
            Assert.Equal(Color.FromHex("#2196F3"), app.tabs.BarBackgroundColor);
            from = Printed().Length;
            // A second without another "flashlight on" shows that the flashing stopped along with
            // the warning.
            Thread.Sleep(1000);
            Assert.Equal(0, Count("flashlight on", from));

            // Without a flashlight the phone still vibrates, and the vibration is cancelled.
            Handset.HasFlashlight = false;
            PosService.isWarning = true;
            Expect("vibrate 450 ms", from);
            PosService.isWarning = false;
            Expect("vibration cancelled", from);
        }

        [Fact]
        public void Settings_switches_rule_the_warning_and_the_alarm_sound()
        {
            var app = Launch();
            // The first tap must turn the alarm sound off. The next two taps turn it back on,
            // which plays the "Allarm" sound, and off again, which releases that player.
            Handset.Tap("AlarmSoundSwitch");
            Assert.False(app.AlarmSoundEnabled);
            Handset.Tap("AlarmSoundSwitch");
            Expect("sound Allarm: playing, looping");
            Handset.Tap("AlarmSoundSwitch");
            Expect("sound Allarm: released");

            Handset.Tap("FlashlightSwitch");
            Handset.Tap("VibrationSwitch");
            int from = Printed().Length;
            // With the flashlight and vibration switched off and the sound still off, the warning
            // should only turn the tab bar red.
            PosService.isWarning = true;
            Expect("vibration cancelled", from);
            Thread.Sleep(1000);
            Assert.Equal(Color.Red, app.tabs.BarBackgroundColor);
            Assert.Equal(0, Count("flashlight on", from));
            Assert.Equal(0, Count("vibrate", from));
            Assert.Equal(0, Count("sound", from));
        }

        [Fact]
        public void Test_button_flips_the_warning_and_its_colour()
        {
            var app = Launch();
            // The button is looked up on the third tab, where the tap below finds it by the same
            // name.
            var button = app.tabs.Children[2].FindByName<Button>("TestButton");

            Handset.Tap("TestButton");
            Assert.True(PosService.isWarning);
            Expect("flashlight on");
            Assert.Equal(Color.Red, button.BackgroundColor);
            Assert.Equal(Color.Red, app.tabs.BarBackgroundColor);

            Handset.Tap("TestButton");
            Assert.False(PosService.isWarning);
            Expect("sound alertsound: released");
            Assert.Equal(Color.Gray, button.BackgroundColor);
        }

        [Fact]
        public void Out_of_service_removes_the_updates_and_later_fixes_reach_nothing()
        {
            using var server = new Server("false");
            Launch();
            Handset.Location.SetProvider(false);
            Handset.Location.SetProvider(true);
            Expect("OnProviderDisabled");
            Expect("OnProviderEnabled");

            Handset.Location.OutOfService();
            Expect("gps: updates removed");
            Handset.Location.Fix(19.04, 47.49);
            // The app's listener was removed on OutOfService, so the fix reaches nothing and the
            // first post has an empty list.
            Assert.Contains("\"coordinates\":[]", server.Post(0));
        }

        [Fact]
        public void Closing_stops_the_service_the_flashing_and_the_sound()
        {
            using var server = new Server("true");
            Launch();
            PosService.isWarning = true;
            Expect("sound alertsound: playing");

            int from = Printed().Length;
            Close(running[0]);
            Expect("service PosService stopped", from);
            Expect("vibration cancelled", from);
            Expect("sound alertsound: stopped", from);
            // Six seconds is longer than the 5000 ms post interval, so a service timer still
            // running after Close would have posted by now.
            Thread.Sleep(6000);
            Assert.Empty(server.Posts);
        }
    }
}
