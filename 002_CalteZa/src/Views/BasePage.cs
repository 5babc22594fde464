/*
 * Builds a page shell that stacks a subclass's content, a loading indicator and a hidden login
 * overlay inside one AbsoluteLayout. A subclass assigns mainLayout and then calls setPageContent,
 * which creates every control. performLogin then ties the overlay's visibility to the model's
 * notAuthenticated property and keeps the model for the Entra button. Login, cancel and hardware
 * back each hide the overlay or form and restore the navigation back button, and the outcome
 * reaches subclasses through the loginSuccess and loginFailed hooks. Registration opens as a modal
 * page.
 */
using FFImageLoading.Forms;
using CalteZa.ViewModel;
using CalteZa.Models;
using System;
using Xamarin.Forms;
using System.Windows.Input;
using CalteZa.Helper;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace CalteZa.Views
{
    public class BasePage : ContentPage
    {
        /// <summary>
        /// Root container that becomes the page Content; it is created in setPageContent.
        /// </summary>
        AbsoluteLayout absoluteLayout;
        /// <summary>
        /// Loading overlay, shown while a login request runs and usable by subclasses around their
        /// own work.
        /// </summary>
        public StackLayout boxLoading;
        protected bool toolbarEnabled = false;
        /// <summary>
        /// Must be assigned by the subclass before setPageContent runs, because that method adds it
        /// as the first child of the root layout.
        /// </summary>
        protected Layout<View> mainLayout;
        protected StackLayout loginForm;
        Entry username, password;
        Label errorLabel;
        /// <summary>
        /// Set by performLogin; LoginButton_Clicked calls login on it, so performLogin must have
        /// run before the Entra button is used.
        /// </summary>
        ApplicationModel model;
        public BaseViewModel viewModel;
        /// <summary>
        /// Wraps loginForm so the form can scroll on short screens; its visibility decides whether
        /// the login overlay is shown at all.
        /// </summary>
        protected ScrollView loginScrollView;

        public BasePage()
        {
        }

        /// <summary>
        /// Assembles the whole page. It must run once, after mainLayout is set and before
        /// performLogin, because performLogin and the click handlers use the controls created here.
        /// loadingText is handed to the activity indicator container.
        /// </summary>
        protected void setPageContent(string loadingText = "loading")
        {   

            absoluteLayout = new AbsoluteLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = new Color(.95, .95, 0, 95)
            };

            absoluteLayout.Children.Add(mainLayout);
            // Replaces the background given in the initializer, so the root layout ends up white.
            absoluteLayout.BackgroundColor = Color.White;
            //setto il posto iniziale del mainLayout rispetto al contenitore
            LayoutHelper.setToPointOfTheScreen(mainLayout, .0, .0, 1, 1);

            //activity indicator
            boxLoading = LayoutHelper.createActivityIndicatorContainer(absoluteLayout, loadingText);

            // Form children are added in a fixed order: header 0, email 1, password 2, Entra 3,
            // Registrati 4, Annulla 5, error label 6. The Clicked wiring below reads the buttons
            // back by these indexes, so inserting a child earlier shifts them.
            loginForm = new StackLayout()
            {
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["LightGray"],
                Padding = new Thickness(0, 5, 0, 10)
            };

            loginScrollView = new ScrollView();
            loginScrollView.Content = loginForm;

            loginForm.Children.Add(new StackLayout() { Padding = new Thickness(20, 5, 20, 10), Children = { new Label() { Text="Effettua l'accesso  per gestire il servizio selezionato!", FontFamily=Helper.Helper.FindResource("OpenSansSemiBold"), FontSize=30, HorizontalTextAlignment=TextAlignment.Center}, new Label() { Text="Se sei loggato puoi accedere ad un'area riservata e scoprire tutti i vantaggi dedicati a te.", FontSize=25,FontFamily=Helper.Helper.FindResource("OpenSansRegular"),  HorizontalTextAlignment=TextAlignment.Center} } });

            //inserisci email
            loginForm.Children.Add(new StackLayout() { WidthRequest=App.ScreenWidth-20,HorizontalOptions=LayoutOptions.Center, Children = { new Label() { Text="Inserisci la tua email",FontFamily= Helper.Helper.FindResource("OpenSansSemiBold"), HorizontalTextAlignment= TextAlignment.Start, Padding = new Thickness(10, 0 ,0 ,1) },
                          (username = new Entry()
                          {
                              TextColor = Color.Black,
                              Placeholder = "Inserisci email",
                              PlaceholderColor = Color.Gray,
                              HeightRequest = 50,
                              FontFamily= Helper.Helper.FindResource("OpenSansRegular"),
                              Keyboard = Keyboard.Email
                          })
                 }
            });

            //inserisci password
            loginForm.Children.Add(new StackLayout() {WidthRequest = App.ScreenWidth - 20, HorizontalOptions = LayoutOptions.Center, Children = { new Label() { Text="Inserisci la tua password",FontFamily= Helper.Helper.FindResource("OpenSansSemiBold"), HorizontalTextAlignment= TextAlignment.Start, Padding = new Thickness(10, 0 ,0 ,1) },
                          (password = new Entry()
                          {
                              IsPassword = true,
                              TextColor = Color.Black,
                              Placeholder = "Inserisci password",
                              PlaceholderColor = Color.Gray,
                              HeightRequest = 50,
                              FontFamily= Helper.Helper.FindResource("OpenSansRegular"),
                          })
                 }
            });
      
            //pulsante entra
            loginForm.Children.Add(
                new StackLayout() {
                    Padding = new Thickness(0, 20, 0, 10),
                    Children =
                    {
                        new Button() {
                            // Like the entry rows, the width is the screen width less 20, centred:
                            // on a 400-unit screen the button is 380 wide with 10 on each side.
                            Text = "Entra",
                            WidthRequest=App.ScreenWidth-20,
                            FontAttributes = FontAttributes.Bold,
                            CornerRadius=11,
                            HorizontalOptions= LayoutOptions.Center
                     }
                 }
             });

            ((Button)(loginForm.Children[3] as StackLayout).Children[0]).Clicked += LoginButton_Clicked;


            //pulsante registrati
            loginForm.Children.Add(
                new StackLayout()
                {
                    Padding = new Thickness(0, 20, 0, 10),
                    Children =
                    {
                        new Button() {
                            Text = "Registrati",
                            WidthRequest=App.ScreenWidth-20,
                            FontAttributes = FontAttributes.Bold,
                            TextColor= (Color)Xamarin.Forms.Application.Current.Resources["AppOrange"],
                            BackgroundColor= Color.White,
                            BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["AppOrange"],
                            BorderWidth=1,
                            CornerRadius=11,
                            HorizontalOptions= LayoutOptions.Center
                     }
                 }
             });

            ((Button)(loginForm.Children[4] as StackLayout).Children[0]).Clicked += RegisterButton_Clicked;

            //pulsante annulla
            loginForm.Children.Add(
                new StackLayout()
                {
                    Padding = new Thickness(0, 10, 0, 10),
                    Children =
                    {
                        new Button()  {
                            Text = "Annulla",
                            WidthRequest=App.ScreenWidth-20,
                            FontAttributes = FontAttributes.Bold,
                            CornerRadius=11,
                            BackgroundColor= Color.White,
                            BorderWidth=1,
                            TextColor = (Color)Xamarin.Forms.Application.Current.Resources["AppOrange"],
                            BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Primary"],
                            HorizontalOptions= LayoutOptions.Center
                     }
                 }
             });

            ((Button)(this.loginForm.Children[5] as StackLayout).Children[0]).Clicked += CloseButton_Clicked;


            // Starts hidden; LoginButton_Clicked hides it again before each attempt.
            errorLabel = new Label()
            {
                TextColor = Color.Red,
                IsVisible = false
            };

            this.loginForm.Children.Add(errorLabel);

            // Proportional bounds of 0,0,1,1 with AbsoluteLayoutFlags.All make the overlay fill
            // the whole root layout; since it is added after mainLayout it is drawn over the page
            // content.
            AbsoluteLayout.SetLayoutBounds(loginScrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(loginScrollView, AbsoluteLayoutFlags.All);
            // Stays hidden until performLogin binds its visibility to the model.
            loginScrollView.IsVisible = false;
            this.absoluteLayout.Children.Add(this.loginScrollView);


            //riferimento alla pagina
            Content = absoluteLayout;
        }

        /// <summary>
        /// Opens registration as a modal page above the current stack, leaving the login overlay in
        /// place beneath it.
        /// </summary>
        private async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new RegistrationPage());
        }

        /// <summary>
        /// Shows the login overlay whenever the model reports the user as not authenticated, since
        /// visibility is bound to the model's notAuthenticated property rather than set once. The
        /// navigation back button is hidden while the overlay is up.
        /// </summary>
        protected void performLogin(ApplicationModel model)
        {
            this.model = model;
            loginScrollView.BindingContext = model;
            loginScrollView.SetBinding(ScrollView.IsVisibleProperty, "notAuthenticated");
            loginForm.IsVisible = true;
            NavigationPage.SetHasBackButton(this, false);
        }

        /// <summary>
        /// Cancel: hides the overlay, restores the back button and tells the subclass through
        /// loginFailed that no login took place.
        /// </summary>
        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            loginScrollView.IsVisible = false;
            NavigationPage.SetHasBackButton(this, true);
            loginFailed();
        }

        /// <summary>
        /// Shows the loading box, then asks the model to log in; an empty email or password skips
        /// the call and shows the same alert as rejected credentials. On success only the inner
        /// form is hidden, not the scroll view, and loginSuccess runs. The loading box is hidden
        /// again after every branch that completes.
        /// </summary>
        private async void LoginButton_Clicked(object sender, EventArgs e)
        {
            errorLabel.IsVisible = false;
            this.boxLoading.IsVisible = true;
            if(!String.IsNullOrEmpty(username.Text) && !String.IsNullOrEmpty(password.Text))
            {
                if(await model.login(username.Text, password.Text))
                {
                    loginForm.IsVisible = false;
                    loginSuccess();
                    NavigationPage.SetHasBackButton(this, true);
                }
                else
                {
                    await DisplayAlert("Errore login", "Username o password errati", "ok");
                }
            }
            else
            {
                await DisplayAlert("Errore login", "Username o password errati", "ok");
            }
            boxLoading.IsVisible = false;
        }

        /// <summary>
        /// Pushes a page onto this page's navigation stack with animation; being async void,
        /// callers cannot await it.
        /// </summary>
        public async void NavigateTo(Page page)
        {
            await Navigation.PushAsync(page, true);
        }

        /// <summary>
        /// Hook for subclasses, called after a successful login; empty by default.
        /// </summary>
        protected virtual void loginSuccess() { 

        }

        /// <summary>
        /// Hook for subclasses, called when the user cancels the login form; empty by default.
        /// </summary>
        protected virtual void loginFailed() { 
        
        }

        /// <summary>
        /// While the login overlay is visible, the hardware back button closes it and returns true
        /// so the page stays; otherwise normal back navigation happens. Unlike Annulla, this path
        /// does not call loginFailed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (loginScrollView.IsVisible)
            {
                loginScrollView.IsVisible = false;
                NavigationPage.SetHasBackButton(this, true);
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
