// The QR codes CalteZa reads are plain text "kind:id":
//   poi:ID     the detail of the point of interest ID   (PoiEventPage(ID, POI))
//   event:ID   the detail of the event ID               (PoiEventPage(ID, EVENT))
//   totem:ID   the exhibit totem whose id is ID          (TotemPage(ID); FireTotemViewModel
//              looks the totem up by its id among the totems node)
// The kind is read without regard to case and ID is a whole number; any other code is refused
// with an alert.
using System;
using CalteZa.Models;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace CalteZa.Views
{
    /// <summary>
    /// The QR-Code tab: the camera scans while the page is shown, and a code opens the page it
    /// names on top of this one.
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
                Page page = pageOf(result.Text);
                if (page != null)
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
