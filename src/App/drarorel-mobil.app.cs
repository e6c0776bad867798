using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Media;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendeVex.App
{
    public class MainApp : Application
    {
        static MainApp? _instance;

        string _serialNumber;

        public TabbedPage? tabs;

        CancellationTokenSource cts;
        public MediaPlayer mediaPlayer;

        public static MainApp Instance
        {
            get
            {
                // The constructor also sets the instance, so the most recently constructed app is
                // the one returned.
                if (_instance == null)
                {
                    _instance = new MainApp();
                }

                return _instance;
            }
        }

        public string SerialNumber
        {
            set
            {
                _serialNumber = value;

                // Values of length 0 or 1 are kept in memory but never persisted.
                if (_serialNumber.Length>1)
                {
                    Properties["Serial"] = _serialNumber;
                    SavePropertiesAsync();
                }
            }
            get
            {
                return _serialNumber;
            }
        }

        public string DeviceName { get; set; }
        /// <summary>
        /// Gps a háttérben is működjön
        /// </summary>
        public bool GPSService { get; set; }


        /// <summary>
        /// Zűményvezérléshez szükséges 
        /// </summary>
        public bool FlashlightEnabled {get;set;} = true;
        /// <summary>
        /// Zűményvezérléshez szükséges 
        /// </summary>
        public bool VibrationEnabled {get;set;} = true;
        /// <summary>
        /// Zűményvezérléshez szükséges 
        /// </summary>
        public bool AlarmSoundEnabled {get;set;} =true;

        public MainApp()
        {
            this._serialNumber = "";
            DeviceName = "";
            GPSService = false;

            tabs = new TabbedPage();

            // Webes oldal 1. lap
            tabs.Children.Add(new WebPage(this) { Title = "Védtelen" });


            // Figyelmeztetési beállítások 2. lap
            tabs.Children.Add(new WarningSettingsPage
            {
                Title = "Beállítások",            
            });

            // Teszt 3. lap
            tabs.Children.Add(new TestPage
            {
                Title = "Teszt",
            });


            MainPage = tabs;

            // A stored serial is restored only under the same length rule as the setter.
            if (Properties.ContainsKey("Serial") && ((Properties["Serial"] as string)!.Length>1))
            {
                    _serialNumber = (Properties["Serial"] as string)!;
            }

            // Initialize the singleton instance
            _instance = this;
        }


        /// <summary>
        /// A figyelmeztetés állapota szerint be- vagy kikapcsolja a lámpát és vibrációt
        /// </summary>
        public async void UpdateWarningStatus()
        {
            (tabs!.Children[2] as TestPage)!.UpdateButtonColor(PosService.isWarning);
            // The awaited start does not return until the loop is cancelled; callers of this async
            // void method never wait for it.
            if (PosService.isWarning)
            {
                // Háttér beállítása pirosra
                tabs!.BarBackgroundColor = Color.Red;
                // Villogtatás és rezgés indítása
                await StartFlashingLightAndVibrate();
            }
            else
            {
                //Háttér visszaállítása
                tabs!.BarBackgroundColor =  Color.FromHex("#2196F3");
                // Kikapcsolja a lámpát és vibrációt
                await StopFlashingLightAndVibrate();
            }
        }

        // Kapcsolgatja a figyelmeztetést
        private void StartAutoToggleWarning()
        {
            // Returning true repeats the timer every 15 seconds without end.
            Device.StartTimer(TimeSpan.FromSeconds(15), () =>
            {
                PosService.isWarning = !PosService.isWarning;
                UpdateWarningStatus();
                return true;
            });
        }

        // villogás
        private async Task StartFlashingLightAndVibrate()
        {

            // A previous blink loop is cancelled here; its pending Task.Delay throws, which ends
            // that loop through the catch below.
            if (cts != null)
            {
                cts.Cancel();
                cts.Dispose();
            }

            cts = new CancellationTokenSource();

            // Only one player is created, so starting again while the alarm already loops does not
            // stack a second sound.
            if (AlarmSoundEnabled && mediaPlayer== null)
            {
                mediaPlayer = MediaPlayer.Create(global::Android.App.Application.Context, Resource.Raw.alertsound);
                mediaPlayer.Looping = true; // Loop the sound
                mediaPlayer.Start();
            }

            try
            { 
                while (!cts.Token.IsCancellationRequested)
                {
                    // One blink cycle is 450 ms lit plus 450 ms dark, so 900 ms in total.
                    // Vibration runs during the dark half.
                    var time = 450;

                    if ( FlashlightEnabled )
                        try { await Flashlight.TurnOnAsync(); } catch (FeatureNotSupportedException) { }

                    await Task.Delay(time, cts.Token); // fent 
                    
                    if ( FlashlightEnabled )
                        try { await Flashlight.TurnOffAsync(); } catch (FeatureNotSupportedException) { }

                    // Cancel stops a vibration that is already running when the setting is
                    // switched off during an alert.
                    if ( VibrationEnabled )
                        Vibration.Vibrate(time); 
                    else
                        Vibration.Cancel();

                    // Cancelling the token makes this delay throw TaskCanceledException, which is
                    // how the loop normally ends.
                    await Task.Delay(time, cts.Token); // lent 
                }
            }
            catch (Exception ex)
            {
                // Handle any errors that might occur
                Console.WriteLine("Error: " + ex.Message);
            }

        }

        // leállítja a lámpát és a villogást
        public async Task StopFlashingLightAndVibrate()
        {
            if (cts != null)
            {
                cts.Cancel(); // Cancel the token to stop the loop
                try
                {
                    // Ensure the vibration is canceled
                    Vibration.Cancel();

                    // Make sure the flashlight is turned off
                    await Flashlight.TurnOffAsync();
                }
                catch (Exception ex)
                {
                    // You can log or handle any exceptions here
                    Console.WriteLine("Error turning off flashlight: " + ex.Message);
                }
                finally
                {
                    // Clearing the field makes a repeated stop skip this block and keeps Start
                    // from cancelling a disposed source.
                    cts.Dispose(); // Dispose of the CancellationTokenSource
                    cts = null;     // Clear the reference for the next run
                }
            }

            // The player is released and cleared so the next start creates a fresh one.
            if (mediaPlayer != null)
            {
                mediaPlayer.Stop();
                mediaPlayer.Release();
                mediaPlayer = null;
            }
        }


    }
}
