// Stand-in for Forms9Patch's Label: a Xamarin.Forms Label (same TextProperty) that also keeps how
// its font should shrink to fit; with no renderer here the text is shown whole.
namespace Forms9Patch
{
    public enum AutoFit { None, Width, Lines }

    public class Label : Xamarin.Forms.Label
    {
        public static readonly Xamarin.Forms.BindableProperty AutoFitProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(AutoFit), typeof(AutoFit), typeof(Label), AutoFit.None);

        public AutoFit AutoFit
        {
            get => (AutoFit)GetValue(AutoFitProperty);
            set => SetValue(AutoFitProperty, value);
        }
    }
}
