// Stand-in for the phone: launches MainActivity as Android's launcher would, and reads the
// user's actions, one a line (see README). "screen" is its renderer: it prints what the
// Xamarin.Forms pages show.
using System;
using System.Globalization;
using System.Linq;
using Android.Host;
using FendeVex;
using Xamarin.Forms;

for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--no-location") Handset.LocationGranted = false;
    else if (args[i] == "--data") Handset.DataDir = args[++i];
}
var activity = Handset.Launch<MainActivity>();
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var words = line.Trim().Split(' ', 2);
    var rest = words.Length > 1 ? words[1] : "";
    try
    {
        switch (words[0])
        {
            case "gps" when rest == "off" || rest == "on": Handset.Location.SetProvider(rest == "on"); break;
            case "gps" when rest == "lost": Handset.Location.OutOfService(); break;
            case "gps":
                var at = rest.Split(' ').Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                Handset.Location.Fix(at[0], at[1]);
                break;
            case "tap": Handset.Tap(rest); break;
            case "answer": Handset.Answer(rest); break;
            case "cancel": Handset.Answer(null); break;
            case "screen": Handset.Run(Screen); break;
            case "": break;
            default: Console.WriteLine("unknown action: " + line); break;
        }
    }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
    {
        Console.WriteLine("usage: gps LON LAT");
    }
}
Handset.Destroy(activity);

static void Screen()
{
    var tabs = (TabbedPage)Xamarin.Forms.Application.Current.MainPage;
    Console.WriteLine($"tabs: {string.Join(" | ", tabs.Children.Select(p => p.Title))}; bar {tabs.BarBackgroundColor.ToHex()}");
    foreach (var element in Handset.Elements(tabs))
    {
        switch (element)
        {
            case Label label: Console.WriteLine($"  label: {label.Text}"); break;
            case Switch toggle: Console.WriteLine($"  switch: {(toggle.IsToggled ? "on" : "off")}"); break;
            case Button button: Console.WriteLine($"  button: {button.Text} ({button.BackgroundColor.ToHex()})"); break;
            case WebView web: Console.WriteLine($"  web: {(web.Source as UrlWebViewSource)?.Url}"); break;
        }
    }
}
