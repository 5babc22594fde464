/*
 * Builds a profile screen that holds both a sign-in form and a signed-in profile editor in one
 * scrolling stack, and shows one or the other through IsVisible bindings to
 * applicationModel.notAuthenticated and applicationModel.authenticated. A UserViewModel created
 * with a reference to this page is the binding context, so every field, counter, list and command
 * here reads and writes view-model state. The page does no loading itself: customOnAppearing
 * forwards to the view model's load. Edits to name or surname raise the view model's
 * isVisibleButtonModify flag, which reveals the save button. Picking a new photo uploads it
 * through the application model while the loading box is shown.
 */
using System;
using Xamarin.Forms;
using CalteZa.ViewModel;
using Plugin.Media.Abstractions;
using Plugin.Media;
using CalteZa.CustomControls;
using CalteZa.Helper;
using System.Linq;
using FFImageLoading.Forms;


namespace CalteZa.Views
{
    public class UserPage : BasePage
    {

        /// <summary>
        /// Binding context for the whole page; it is built with this page, so it can reach back
        /// into it.
        /// </summary>
        UserViewModel userViewModel;
        AbsoluteLayout absLayout;
        ScrollView scroll;
        StackLayout stackScroll;
        /// <summary>
        /// Photo picked most recently; replaced and disposed on each new pick, and left null after
        /// a cancelled pick.
        /// </summary>
        MediaFile mediaFile;
        /// <summary>
        /// Kept as a field so that its Source can be bound to the user's AvatarSource once the
        /// image stack is built.
        /// </summary>
        CachedImage imageProfile;
        /// <summary>
        /// Created once and reused; it shows while the view model's isVisibleButtonModify is set,
        /// that is after an edit and until it is saved.
        /// </summary>
        Button editProfileButton;

        public UserPage()
        {
            // Set before BindingContext is assigned; the binding resolves "title" once the view
            // model becomes the context below.
            this.SetBinding(TitleProperty, "title");

            scroll = new ScrollView();
            stackScroll = new StackLayout();
            stackScroll.BackgroundColor = (Color)Application.Current.Resources["LightGray"];
            scroll.Content = stackScroll;
            // Created before the form views so that the bindings attach to a ready context as soon
            // as it is assigned.
            userViewModel = new UserViewModel(this);
            BindingContext = userViewModel;

            absLayout = new AbsoluteLayout();

            // The sign-in form is added first and the signed-in form second; both stay in
            // stackScroll for the page's lifetime and only their visibility changes.
            createLoginFormView();
            createLoggedFormView();

            // The absolute layout is handed to the base page as its mainLayout, with the scroll
            // view as its only child added here.
            mainLayout = absLayout;
            // Proportional bounds (0, 0, 1, 1) with all flags make the scroll view fill the whole
            // absolute layout at any size.
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);
            absLayout.Children.Add(scroll);

            // Starts in the loading state; the view model is expected to switch the content once
            // load has run.
            setPageContent("loading");
        }


        /// <summary>
        /// Not an override of OnAppearing, so it runs only when called from outside; each call asks
        /// the view model to load again.
        /// </summary>
        public void customOnAppearing()
        {
            userViewModel.load();
        }



        private void createLoginFormView()
        {
            var logForm = new StackLayout();
            // Visible only while the application model reports no signed-in user; the form in
            // createLoggedFormView uses the opposite flag.
            logForm.SetBinding(VisualElement.IsVisibleProperty, new Binding("applicationModel.notAuthenticated"));

            var header = new StackLayout
            {
                Padding = new Thickness(30, 50, 30, 60),
                Children =
                {
                    new Label { Text = "Entra in Calteza", FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"), FontSize = 30, HorizontalTextAlignment= TextAlignment.Center },
                    new Label { Text = "Scopri come pianificare i tuoi viaggi", FontSize = 25, FontFamily = Helper.Helper.FindResource("OpenSansRegular"),HorizontalTextAlignment= TextAlignment.Center }
                }
            };


            var formEmail = new StackLayout
            {
                WidthRequest = App.ScreenWidth - 20,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label {Text = "La tua email",  FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"), HorizontalTextAlignment= TextAlignment.Start, Padding = new Thickness(10, 0, 0, 1) },
                    new Entry { TextColor=Color.Black, Placeholder = "Inserisci email",  FontFamily = Helper.Helper.FindResource("OpenSansRegular"),PlaceholderColor=Color.Gray, HeightRequest = 50, ClearButtonVisibility = ClearButtonVisibility.WhileEditing, Keyboard = Keyboard.Email  }
                }
            };

            // Children[1] is the Entry because of the initializer order above; Entry.Text binds
            // two-way by default, so typing writes straight into the view model's username.
            formEmail.Children[1].SetBinding(Entry.TextProperty, new Binding("username"));

            var formPassword = new StackLayout
            {
                WidthRequest = App.ScreenWidth - 20,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = "La tua password",  FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"), HorizontalTextAlignment= TextAlignment.Start, Padding = new Thickness(10, 0, 0, 1) },
                    new Entry { IsPassword = true, TextColor=Color.Black, FontFamily = Helper.Helper.FindResource("OpenSansRegular"), Placeholder = "Inserisci password", PlaceholderColor=Color.Gray, HeightRequest = 50 }
                }
            };

            // Same two-way pattern as the email field, writing the typed text into the view
            // model's password.
            formPassword.Children[1].SetBinding(Entry.TextProperty, new Binding("password"));


            logForm.Children.Add(header);
            logForm.Children.Add(formEmail);
            logForm.Children.Add(formPassword);

            var loginButton = new StackLayout()
            {
                Padding = new Thickness(0, 30, 0, 10),
                Children =
                {
                    new Button { Text = "Entra", WidthRequest = App.ScreenWidth - 20, CornerRadius=11, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center }
                }
            };

            // Tapping "Entra" runs the view model's login command with the username and password
            // already bound.
            loginButton.Children[0].SetBinding(Button.CommandProperty, new Binding("login"));
            logForm.Children.Add(loginButton);

            var registrationButton = new StackLayout()
            {
                Spacing = 30,
                Padding = new Thickness(0, 40, 0, 10),
                Children =
                {
                    new Label { Text = "Non sei ancora registrato?", FontAttributes = FontAttributes.Bold,  HorizontalTextAlignment= TextAlignment.Center },
                    new Button{ Text = "Registrati", WidthRequest = App.ScreenWidth - 20 , CornerRadius=11, FontAttributes = FontAttributes.Bold, BackgroundColor=Color.White, BorderWidth=1, TextColor=(Color)Application.Current.Resources["AppOrange"], BorderColor=(Color)Application.Current.Resources["Primary"], HorizontalOptions=LayoutOptions.Center }
                }
            };

            ((Button)registrationButton.Children[1]).Clicked += RegisterButton_Clicked;

            logForm.Children.Add(registrationButton);
            stackScroll.Children.Add(logForm);
        }

        /// <summary>
        /// Opens registration as a modal page over this one rather than pushing it onto the
        /// navigation stack.
        /// </summary>
        private async void RegisterButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new RegistrationPage());
        }

        private void createLoggedFormView()
        {
            var loggedForm = new StackLayout();
            // Visible only while a user is signed in, mirroring the sign-in form's
            // notAuthenticated binding.
            loggedForm.SetBinding(VisualElement.IsVisibleProperty, new Binding("applicationModel.authenticated"));

            // The photo, name fields, people counters and preference lists go in first, so the
            // save and logout buttons sit below them.
            loadUserData(loggedForm);

            // The constructor runs this method once, so the button is created on that first call;
            // the check lets a repeat call reuse the same button and its bindings.
            if (editProfileButton == null)
            {
                editProfileButton = new Button { Text = "SALVA MODIFICHE", FontAttributes = FontAttributes.Bold, WidthRequest = App.ScreenWidth - 20, CornerRadius = 11, HorizontalOptions = LayoutOptions.Center, TextColor=(Color)Application.Current.Resources["AppOrange"], BackgroundColor=Color.Transparent };
                editProfileButton.SetBinding(Button.CommandProperty, new Binding("sendUserModify"));
                // Hidden until an edit sets isVisibleButtonModify in the view model.
                editProfileButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("isVisibleButtonModify"));
            }
            loggedForm.Children.Add(editProfileButton);

            var logoutButton = new Button { Text = "Logout", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, WidthRequest = App.ScreenWidth - 20, CornerRadius = 11, BackgroundColor = Color.White, BorderWidth = 1, TextColor = (Color)Application.Current.Resources["AppOrange"], BorderColor = (Color)Application.Current.Resources["Primary"] };
            logoutButton.SetBinding(Button.CommandProperty, new Binding("logout"));
            loggedForm.Children.Add(logoutButton);
            stackScroll.Children.Add(loggedForm);
        }

        /// <summary>
        /// Builds the profile controls into the given stack without fetching anything; every value
        /// shown arrives through bindings to the view model and applicationModel.me.
        /// </summary>
        private void loadUserData(StackLayout stack)
        {


            // The image is square at a third of the screen width, for example 120 by 120 when
            // App.ScreenWidth is 360; Children[1] is the "Modifica foto" button wired below.
            var imageStack = new StackLayout
            {
                Padding = new Thickness(0, 10, 0, 5),
                Children =
                {
                    (imageProfile = new CachedImage()
                    {
                        WidthRequest = (App.ScreenWidth / 3),
                        HeightRequest = (App.ScreenWidth / 3),
                        Aspect = Aspect.AspectFill,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    }),

                    new Button { Text = "Modifica foto", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, WidthRequest = App.ScreenWidth - 40, CornerRadius = 11, BackgroundColor = Color.White, BorderWidth = 1, TextColor = (Color)Application.Current.Resources["AppOrange"], BorderColor = (Color)Application.Current.Resources["Primary"] },
                }
            };


            ((Button)imageStack.Children[1]).Clicked += ImageEdit_Clicked;
            // The image is bound to the signed-in user's AvatarSource, so it shows the photo the
            // server answers after an upload, and each user's own photo (or none) after a sign-in.
            imageProfile.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("applicationModel.me.user_data.AvatarSource"));

            stack.Children.Add(imageStack);


            var formName = new StackLayout
            {
                WidthRequest = App.ScreenWidth - 20,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label {Text = "Il tuo nome",  FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"), HorizontalTextAlignment= TextAlignment.Start, Padding = new Thickness(10, 0, 0, 1) },
                    new Entry { TextColor=Color.Black, Placeholder = "Inserisci nome", PlaceholderColor=Color.Gray, HeightRequest = 50, WidthRequest=App.ScreenWidth-20,  FontFamily = Helper.Helper.FindResource("OpenSansRegular") }
                }
            };

            // Two-way binding into the signed-in user's name; the TextChanged handler below is
            // what turns an edit into a visible save button.
            formName.Children[1].SetBinding(Entry.TextProperty, new Binding("applicationModel.me.user_data.name"));
            ((Entry)formName.Children[1]).TextChanged += TextChanged;


            stack.Children.Add(formName);

            var formSurname = new StackLayout
            {
                WidthRequest = App.ScreenWidth - 20,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label {Text = "Il tuo cognome", FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"), HorizontalTextAlignment= TextAlignment.Start, Padding = new Thickness(10, 0, 0, 1) },
                    new Entry { TextColor=Color.Black, Placeholder = "Inserisci cognome",  FontFamily = Helper.Helper.FindResource("OpenSansRegular"), PlaceholderColor=Color.Gray, HeightRequest = 50, WidthRequest=App.ScreenWidth-20 }
                }
            };

            // Same pattern as the name field, bound to the user's surname and sharing the same
            // TextChanged handler.
            formSurname.Children[1].SetBinding(Entry.TextProperty, new Binding("applicationModel.me.user_data.surname"));
            ((Entry)formSurname.Children[1]).TextChanged += TextChanged;

            stack.Children.Add(formSurname);

            // First of three accordions built the same way: orange background, white title and the
            // same icon-font indicator.
            var accordionPeople = LayoutHelper.createAccordion("CHI VIAGGIA CON TE");

            accordionPeople.BackgroundColor = (Color)Application.Current.Resources["AppOrange"];
            accordionPeople.TitleColor = Color.White;
            accordionPeople.IndicatorView = LayoutHelper.labelIcon("\uf077", 30, "White", "FontAwesomeSolid");

            // The negative top margin pulls the counter rows 15 units up toward the accordion
            // header.
            var peopleContentView = new StackLayout() { Padding = new Thickness(0, 0, 0, 30), Margin = new Thickness(0, -15, 0, 0) };

            // An 18-high frame whose centred label shows the view model's adults count.
            var adults = new Frame { HeightRequest = 18, HasShadow = false };
            adults.Content = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            adults.Content.SetBinding(Label.TextProperty, new Binding("adults"));

            var buttonAdultPlus = createImageButton("circle_plus.png");
            var buttonAdultMinus = createImageButton("circle_minus.png");

            // Plus and minus only run view-model commands; the counter label updates through its
            // own binding.
            buttonAdultPlus.SetBinding(ImageButton.CommandProperty, new Binding("adultsPlus"));
            buttonAdultMinus.SetBinding(ImageButton.CommandProperty, new Binding("adultsMinus"));

            // Each row puts the value, then minus, then plus, in the first three grid columns
            // built by createContentPeople.
            peopleContentView.Children.Add(createContentPeople("ADULTI", adults, buttonAdultPlus, buttonAdultMinus));

            // Same counter pattern as adults, bound to young_people and its own plus and minus
            // commands.
            var youngPeople = new Frame { HeightRequest = 18, HasShadow = false };
            youngPeople.Content = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            youngPeople.Content.SetBinding(Label.TextProperty, new Binding("young_people"));

            var buttonYoungPlus = createImageButton("circle_plus.png");
            var buttonYoungMinus = createImageButton("circle_minus.png");

            buttonYoungPlus.SetBinding(ImageButton.CommandProperty, new Binding("youngPeoplePlus"));
            buttonYoungMinus.SetBinding(ImageButton.CommandProperty, new Binding("youngPeopleMinus"));

            peopleContentView.Children.Add(createContentPeople("BAMBINI", youngPeople, buttonYoungPlus, buttonYoungMinus));

            // Same counter pattern again, bound to children and the childrenPlus and childrenMinus
            // commands.
            var children = new Frame { HeightRequest = 18, HasShadow = false };
            children.Content = new Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            children.Content.SetBinding(Label.TextProperty, new Binding("children"));

            var buttonChildrenPlus = createImageButton("circle_plus.png");
            var buttonChildrenMinus = createImageButton("circle_minus.png");

            buttonChildrenPlus.SetBinding(ImageButton.CommandProperty, new Binding("childrenPlus"));
            buttonChildrenMinus.SetBinding(ImageButton.CommandProperty, new Binding("childrenMinus"));

            peopleContentView.Children.Add(createContentPeople("NEONATI", children, buttonChildrenPlus, buttonChildrenMinus));

            accordionPeople.AccordionContentView = peopleContentView;

            stack.Children.Add(accordionPeople);



            var accordionPreferences = LayoutHelper.createAccordion("COSA PREFERISCI VISITARE");

            accordionPreferences.BackgroundColor = (Color)Application.Current.Resources["AppOrange"];
            accordionPreferences.IndicatorView = LayoutHelper.labelIcon("\uf077", 30, "White", "FontAwesomeSolid");
            accordionPreferences.TitleColor = Color.White;
            var prefContentView = new StackLayout() { Padding = new Thickness(5) };


            // The list's height is fixed at half the screen width, for example 180 when
            // App.ScreenWidth is 360, and the list sits inside the page's scroll view.
            var prefListView = new ListView();

            prefListView.HeightRequest = App.ScreenWidth / 2;
            // The list shows the view model's Categories collection; the transport list below
            // binds to transportmeans instead.
            prefListView.SetBinding(ListView.ItemsSourceProperty, "Categories");

            // A separate template object is made for each list, each given this page.
            prefListView.ItemTemplate = new UserPreferenceDataTemplate(this).getDataTemplate();

            prefContentView.Children.Add(prefListView);


            accordionPreferences.AccordionContentView = prefContentView;

            stack.Children.Add(accordionPreferences);

            var accordionTransportPreferences = LayoutHelper.createAccordion("COME PREFERISCI MUOVERTI");

            accordionTransportPreferences.BackgroundColor = (Color)Application.Current.Resources["AppOrange"];
            accordionTransportPreferences.IndicatorView = LayoutHelper.labelIcon("\uf077", 30, "White", "FontAwesomeSolid");
            accordionTransportPreferences.TitleColor = Color.White;
            var prefTransportContentView = new StackLayout() { Padding = new Thickness(5) };

            var prefTransportListView = new ListView();

            prefTransportListView.HeightRequest = App.ScreenWidth / 2;
            // Uses the same item template as the category list, only with the view model's
            // transportmeans collection as its source.
            prefTransportListView.SetBinding(ListView.ItemsSourceProperty, "transportmeans");

            prefTransportListView.ItemTemplate = new UserPreferenceDataTemplate(this).getDataTemplate();

            prefTransportContentView.Children.Add(prefTransportListView);


            accordionTransportPreferences.AccordionContentView = prefTransportContentView;

            stack.Children.Add(accordionTransportPreferences);


        }


        /// <summary>
        /// An Entry whose Text has never been set reports a null OldTextValue, so the first value
        /// filled in by the binding does not reveal the save button; every later change, typed or
        /// bound, does.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {

            if (e.OldTextValue != null)
                setButtonEditVisibility();

        }

        /// <summary>
        /// Writes the flag only when it is still false, so repeated keystrokes don't set it again;
        /// once shown, the button stays until something else clears the flag.
        /// </summary>
        private void setButtonEditVisibility()
        {
            if (!userViewModel.isVisibleButtonModify)
            {
                userViewModel.isVisibleButtonModify = true;
            }
        }

        private async void ImageEdit_Clicked(object sender, EventArgs e)
        {
            // The media plugin is initialized on each tap before its capabilities are checked.
            await CrossMedia.Current.Initialize();

            // On a device that can't pick photos, the user gets a warning and nothing is picked or
            // uploaded.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Attenzione", "Funzione non supportata dal tuo Smartphone", "ok");
                return;
            }

            // The plugin returns null when the user cancels the picker.
            var file = await CrossMedia.Current.PickPhotoAsync();
            // Stored in a field; the upload below reads the picked file from it. The file picked
            // before is released.
            this.mediaFile?.Dispose();
            this.mediaFile = file;

            // After a cancel the previous file has already been disposed, so the field stays null
            // and no upload starts.
            if (this.mediaFile == null)
                return;

            // The base page's loading box covers the screen during the upload and is hidden again
            // on both the failure and success paths before any alert.
            boxLoading.IsVisible = true;

            // updateImage receives the picked file and returns false on failure; on success the
            // new photo appears through the AvatarSource binding, not through code here.
            if (!(await userViewModel.applicationModel.updateImage(this.mediaFile)))
            {
                boxLoading.IsVisible = false;
                await DisplayAlert("Errore", "Errore durante il caricamento dell'immagine", "ok");
                return;
            }
            boxLoading.IsVisible = false;
            await DisplayAlert("Messaggio", "Immagine caricata correttamente.", "ok");
        }

        /// <summary>
        /// Builds one counter row: a white title label above a grid of four star columns weighted
        /// 0.4, 0.1, 0.1 and 0.4. On a 400-wide row that gives 160, 40, 40 and 160; the value takes
        /// the first column, minus the second and plus the third, and the last stays empty.
        /// </summary>
        private StackLayout createContentPeople(string title, Frame valueFrame, ImageButton plus, ImageButton minus)
        {
            var root = new StackLayout() { Spacing = 0 };
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });


            // The padded stack holds only the title, so the title sits above the grid instead of
            // inside a column.
            var stack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, Padding = 10, };
            stack.Children.Add(new Label
            {
                Text = title,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                TextColor = Color.White
            });

            grid.Children.Add(valueFrame, 0, 0);
            grid.Children.Add(minus, 1, 0);
            grid.Children.Add(plus, 2, 0);

            root.Children.Add(stack);

            root.Children.Add(grid);

            return root;

        }

        /// <summary>
        /// Pushes the edit page onto the navigation stack, unlike registration, which opens
        /// modally.
        /// </summary>
        private async void EditProfileButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EditProfilePage());
        }





        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }



        /// <summary>
        /// The string source is converted to a file image source, so the name must match an image
        /// bundled with the app.
        /// </summary>
        private ImageButton createImageButton(String source)
        {
            return new ImageButton()
            {
                Source = source,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center

            };
        }

    }



}
