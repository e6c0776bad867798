/*
 * A page whose test button flips the shared PosService.isWarning flag and then asks
 * MainApp.Instance to refresh warning status; UpdateButtonColor shows a given flag.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendeVex.App
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestPage : ContentPage
    {
        public TestPage()
        {
            InitializeComponent();
        }

        private void OnTestButtonClicked(object sender, EventArgs e)
        {
            PosService.isWarning = !PosService.isWarning;
            // Runs after the toggle so the refresh reads the new value.
            MainApp.Instance.UpdateWarningStatus();
        }

        public void UpdateButtonColor(bool isWarning)
        {
            // Red for warning, gray otherwise.
            TestButton.BackgroundColor = isWarning ? Color.Red : Color.Gray;
        }
    }
}
