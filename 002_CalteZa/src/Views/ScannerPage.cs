using System;
using CalteZa.Models;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace CalteZa.Views
{
    /// <summary>
    /// The QR-Code tab: the camera scans while the page is shown, and a code opens the page it
    /// names on top of this one. The QR codes CalteZa reads are plain text "kind:id":
    /// <list type="bullet">
    /// <item>poi:ID, the detail of the point of interest ID (PoiEventPage(ID, POI));</item>
    /// <item>event:ID, the detail of the event ID (PoiEventPage(ID, EVENT));</item>
    /// <item>totem:ID, the exhibit totem whose id is ID (TotemPage(ID); FireTotemViewModel looks
    /// the totem up by its id among the totems node), opened only for a signed-in user.</item>
    /// </list>
    /// The kind is read without regard to case and ID is a whole number; any other code is refused
    /// with an alert.
    /// </summary>
    public class ScannerPage : ContentPage
    {
        ZXingScannerView scanner;

        public ScannerPage()
        {
            Title = "QR-Code";

            scanner = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            scanner.OnScanResult += Scanner_OnScanResult;

            Content = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        Text = "Inquadra il QR-Code di un luogo, di un evento o di un totem",
                        FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                        FontSize = 18,
                        Padding = new Thickness(20, 10),
                        HorizontalTextAlignment = TextAlignment.Center
                    },
                    scanner
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            scanner.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            scanner.IsScanning = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// The camera reports on its own thread; one code at a time is handled on the main thread.
        /// </summary>
        private void Scanner_OnScanResult(ZXing.Result result)
        {
            scanner.IsAnalyzing = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A totem's page starts playing as the signed-in user as soon as it is made, so none
                // is made for a signed-out one.
                bool totem = (result.Text ?? "").Trim().StartsWith("totem:", StringComparison.OrdinalIgnoreCase);
                if (totem && !((App)Application.Current).applicationModel.authenticated)
                {
                    await DisplayAlert("Attenzione", "Non puoi connetterti al totem se non hai effettuato il login", "OK");
                }
                else if (pageOf(result.Text) is Page page)
                {
                    await Navigation.PushAsync(page);
                }
                else
                {
                    await DisplayAlert("Codice non riconosciuto", "Il codice letto non corrisponde a nessun luogo, evento o totem di CalteZa.", "OK");
                }
                scanner.IsAnalyzing = true;
            });
        }

        private static Page pageOf(string code)
        {
            string[] parts = (code ?? "").Trim().Split(':');
            if (parts.Length != 2 || !int.TryParse(parts[1], out int id))
            {
                return null;
            }
            switch (parts[0].ToLowerInvariant())
            {
                case "poi":
                    return new PoiEventPage(id, CaltezaType.POI);
                case "event":
                    return new PoiEventPage(id, CaltezaType.EVENT);
                case "totem":
                    return new TotemPage(id);
                default:
                    return null;
            }
        }
    }
}
