// The phone stand-in: starts an app on the Xamarin.Forms platform stand-in and a text screen.
namespace FormsHost
{
    public static class Program
    {
        public static int Main(string[] args) => 0;
    }
}
