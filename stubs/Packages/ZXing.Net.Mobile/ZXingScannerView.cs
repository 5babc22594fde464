// Stand-in for ZXing.Net.Mobile's Forms scanner view: while it scans and analyses, a code that the
// host shows to the camera (Stubs.Phone.Scan) is raised as a ZXing result.
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : Xamarin.Forms.View
    {
        bool _isScanning;

        public ZXingScannerView() => IsAnalyzing = true;

        public event ScanResultDelegate OnScanResult;

        public bool IsAnalyzing { get; set; }

        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                if (value == _isScanning)
                    return;
                _isScanning = value;
                if (value)
                    Stubs.Phone.Scanned += CodeShown;
                else
                    Stubs.Phone.Scanned -= CodeShown;
            }
        }

        void CodeShown(string text)
        {
            if (IsAnalyzing)
                OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}
