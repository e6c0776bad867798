/*
 * Copies each switch's state onto the shared MainApp instance. The alarm switch also starts or
 * stops a looping media player stored on that instance, so the sound keeps playing after this page
 * closes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendeVex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarningSettingsPage : ContentPage
    {
        public WarningSettingsPage()
        {
            // The named switches exist only after InitializeComponent runs, so the handlers are
            // attached after it.
            InitializeComponent();

            FlashlightSwitch.Toggled += (s, e) =>
              {
                  MainApp.Instance.FlashlightEnabled = e.Value;
              };
            VibrationSwitch.Toggled += (s, e) =>
            {
                MainApp.Instance.VibrationEnabled = e.Value;
            };

            AlarmSoundSwitch.Toggled += (s, e) =>
            {
                MainApp.Instance.AlarmSoundEnabled = e.Value;
                if (e.Value)
                {
                    // The player is created only when none exists. An existing one is restarted
                    // only if it is not already playing.
                    if (MainApp.Instance.mediaPlayer == null)
                    {
                        MainApp.Instance.mediaPlayer = Android.Media.MediaPlayer.Create(global::Android.App.Application.Context, FendeVex.Resource.Raw.Allarm);
                        MainApp.Instance.mediaPlayer.Looping = true; // Set looping
                        MainApp.Instance.mediaPlayer.Start();
                    }
                    else
                    {
                        if (!MainApp.Instance.mediaPlayer.IsPlaying)
                            MainApp.Instance.mediaPlayer.Start();
                    }
                }
                else
                {
                    if (MainApp.Instance.mediaPlayer != null)
                    {
                        MainApp.Instance.mediaPlayer.Stop();
                        // A released player cannot be started again. Clearing the field makes the
                        // next switch-on create a new player.
                        MainApp.Instance.mediaPlayer.Release();
                        MainApp.Instance.mediaPlayer = null;
                    }
                }
            };
        }
    }
}
