/*
 * Builds the form top to bottom in the constructor: a title, five labelled entries added in screen
 * order by addField, and the two buttons, all inside a scroll view that fills the page. Each entry
 * is bound by name to a RegistrationViewModel property, and the view model is then set as binding
 * context. Registering waits for the view model's message and shows it in an alert; closing pops
 * the modal page.
 */
using System;
using CalteZa.ViewModel;
using Xamarin.Forms;

namespace CalteZa.Views
{
    /// <summary>
    /// Sign-up form, shown modally: name, surname, email and the password twice. The server's
    /// message tells how the registration went; "Chiudi" goes back.
    /// </summary>
    public class RegistrationPage : BasePage
    {
        RegistrationViewModel registrationViewModel;
        StackLayout formLayout;

        public RegistrationPage()
        {
            Title = "Registrazione";
            // LightGray must exist as a Color among the application resources, since it is read
            // through the indexer and cast.
            formLayout = new StackLayout
            {
                Padding = new Thickness(10, 30, 10, 20),
                BackgroundColor = (Color)Application.Current.Resources["LightGray"]
            };

            formLayout.Children.Add(new Label { Text = "Registrati a Calteza", FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"), FontSize = 30, HorizontalTextAlignment = TextAlignment.Center });

            // The order of these calls is the order on screen. Each path names the view model
            // property that receives the typed text, for example password_confirmation.
            addField("Il tuo nome", "Inserisci nome", "name", false, Keyboard.Text);
            addField("Il tuo cognome", "Inserisci cognome", "surname", false, Keyboard.Text);
            addField("La tua email", "Inserisci email", "email", false, Keyboard.Email);
            addField("La tua password", "Inserisci password", "password", true, Keyboard.Default);
            addField("Conferma la password", "Ripeti password", "password_confirmation", true, Keyboard.Default);

            Button registerButton = new Button { Text = "Registrati", WidthRequest = App.ScreenWidth - 20, CornerRadius = 11, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            registerButton.Clicked += RegisterButton_Clicked;
            formLayout.Children.Add(registerButton);

            Button closeButton = new Button { Text = "Chiudi", WidthRequest = App.ScreenWidth - 20, CornerRadius = 11, FontAttributes = FontAttributes.Bold, BackgroundColor = Color.White, BorderWidth = 1, TextColor = (Color)Application.Current.Resources["AppOrange"], BorderColor = (Color)Application.Current.Resources["Primary"], HorizontalOptions = LayoutOptions.Center };
            closeButton.Clicked += CloseButton_Clicked;
            formLayout.Children.Add(closeButton);

            ScrollView scroll = new ScrollView { Content = formLayout };
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);
            mainLayout = new AbsoluteLayout { Children = { scroll } };

            setPageContent("loading");

            // The view model shows the page's loading box while it sends the form.
            registrationViewModel = new RegistrationViewModel(this);
            // The binding context is set after the entries are bound; Xamarin resolves the paths
            // when the context arrives, so this order works.
            BindingContext = registrationViewModel;
        }

        /// <summary>
        /// Each field is a label followed by its entry. Entry.Text binds two-way by default, so the
        /// text typed goes straight into the view model property named by path.
        /// </summary>
        private void addField(string label, string placeholder, string path, bool isPassword, Keyboard keyboard)
        {
            Entry entry = new Entry { TextColor = Color.Black, Placeholder = placeholder, PlaceholderColor = Color.Gray, HeightRequest = 50, IsPassword = isPassword, Keyboard = keyboard, FontFamily = Helper.Helper.FindResource("OpenSansRegular") };
            entry.SetBinding(Entry.TextProperty, path);
            formLayout.Children.Add(new Label { Text = label, FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"), Padding = new Thickness(10, 0, 0, 1) });
            formLayout.Children.Add(entry);
        }

        private async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            // The server's message is shown whatever the outcome. The page stays open even after a
            // successful sign-up, and the user leaves with Chiudi.
            string message = await registrationViewModel.register();
            await DisplayAlert("Registrazione", message, "OK");
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            // The page was pushed modally, so it is closed by popping the modal stack.
            await Navigation.PopModalAsync();
        }
    }
}
