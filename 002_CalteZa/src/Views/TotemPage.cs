/*
 * Shows one totem, chosen by the id passed in, as a vertical stack: its name, a connection
 * message, a free-text message and a pair of connect/disconnect buttons. Every label text, button
 * command and button visibility comes from a string-path binding on a FireTotemViewModel, so the
 * page keeps no state of its own beyond references to its controls. The view model is told to
 * start observing when the page appears and to stop when it disappears, so each start is paired
 * with a stop across navigation.
 */
using CalteZa.CustomControls;
using CalteZa.Models;
using CalteZa.ViewModel;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class TotemPage : BasePage
    {
        FireTotemViewModel viewModel;
        StackLayout contentLayout;

        Button btnConnect;
        Button btnDisconnect;
        Label connectionMessage;
        Label message;
        Label totemName;

        public TotemPage(int id)
        {
            viewModel = new FireTotemViewModel(id);
            // This is set before the SetBinding calls below, so every binding path resolves
            // against this view model. The paths are plain strings, so renaming a view-model
            // property leaves the control blank instead of failing at build time.
            BindingContext = viewModel;

            contentLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 20, 10, 20)
            };

            Title = "Exhibit CalteZa";
            btnConnect = new Button()
            {
                Text = AppResources.TOTEM_CONNECT,
                TextColor = Color.White,
                BackgroundColor = Color.OliveDrab,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10,5,10,5)
            };
            btnDisconnect = new Button()
            {
                Text = AppResources.TOTEM_DISCONNECT,
                TextColor = Color.White,
                BackgroundColor = Color.Orange,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 5, 10, 5)
            };
            // Both buttons stay in the layout and are shown or hidden by two separate view-model
            // flags. Which one appears depends entirely on how the view model sets those two
            // values.
            btnConnect.SetBinding(IsVisibleProperty, "btnConnectionVisibility");
            btnDisconnect.SetBinding(IsVisibleProperty, "btnDisconnectionVisibility");

            btnConnect.SetBinding(Button.CommandProperty, "connectTotem");
            btnDisconnect.SetBinding(Button.CommandProperty, "disconnectTotem");

            connectionMessage = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                TextColor = Color.CadetBlue
            };
            connectionMessage.SetBinding(Label.TextProperty, "connectionMessage");

            message = new Label
            {
                FontSize = 16,
                TextColor = Color.CadetBlue
            };
            message.SetBinding(Label.TextProperty, "message");

            totemName = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 24,
                TextColor = Color.CadetBlue
            };
            // The dotted path reads the name property of the view model's totem object.
            totemName.SetBinding(Label.TextProperty, "totem.name");

            contentLayout.Children.Add(totemName);
            contentLayout.Children.Add(connectionMessage);
            contentLayout.Children.Add(message);
            contentLayout.Children.Add(btnConnect);
            contentLayout.Children.Add(btnDisconnect);

            this.mainLayout = contentLayout;

            setPageContent("loading");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.startObserving();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.stopObserving();
        }
    }

}
