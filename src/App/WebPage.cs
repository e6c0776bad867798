using System;
using Xamarin.Forms;

namespace FendeVex.App
{
    public class WebPage : ContentPage
    {
        MainApp App;
        /// <summary>
        /// Set once by AlertGPS and never reset, so the location prompt shows at most once per page
        /// instance.
        /// </summary>
        bool isAlert;
        public WebPage(MainApp _app)
        {
            this.App = _app;
            // Build the page.
            this.Content = new WebView
            {
                Source = "https://drarorel-app.example",
            };
            isAlert = false;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// The answer is the device's serial number; a cancelled prompt returns null, which leaves
        /// the serial as it is.
        /// </summary>
        public async void CheckSerial(object sender)
        {
            string result = await DisplayPromptAsync("Készülék azonosító", "Mi a készülék azonosítója?", "OK", "Mégsem");
            if (result != null)
                this.App.SerialNumber = result;
        }
        public async void AlertGPS(object sender)
        {
            if (!isAlert)
            {
                isAlert = true;
                await DisplayAlert("Engedélyek", "Kérlek engedélyezd a helymeghatározást és indítsd újra az alkalmazást.", "Bezár");
            }
        }
    }
}
