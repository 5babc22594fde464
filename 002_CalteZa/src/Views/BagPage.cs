/*
 * Shows the signed-in user's bag in one ListView that serves two tabs: the bag button binds it to
 * bag.items with the bag-item template, and the itinerary button binds it to
 * bag.createdItineraries with the created-itinerary template. Rows come from the BagViewModel
 * through data binding, so the page fills its lists by awaiting getBag and never adds rows itself.
 * customOnAppearing decides between fetching and starting a login, and the base page's
 * loginSuccess or loginFailed override then continues the flow. Deleting an item or itinerary
 * first asks for confirmation, then deletes and fetches the whole bag again, with boxLoading shown
 * while the calls run.
 */
using System;
using System.Threading.Tasks;
using CalteZa.ViewModel;
using Xamarin.Forms;
using static CalteZa.Helper.Helper;
using CalteZa.Helper;


namespace CalteZa.Views
{
    public class BagPage : BasePage
    {
        private BagViewModel viewModel;

        private StackLayout mainStack;
        private ScrollView scroll;

        private AbsoluteLayout abs;
        private ListView itemList;
        /// <summary>
        /// Each template is built once, given this page, and reused whenever the tabs switch.
        /// </summary>
        private BagItemDataTemplate bagItemTemplate;
        private CreatedItineraryDataTemplate createTemplate;


        private Button bagButton;
        private Button itineraryButton;

        public BagPage()
        {
            Title = "VALIGIA";
            viewModel = new BagViewModel();
            BindingContext = viewModel;


            var tabGrid = new Grid();
            tabGrid.HeightRequest = 50;
            tabGrid.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(0.5, GridUnitType.Star),
                });

            tabGrid.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(0.5, GridUnitType.Star),
                });

            tabGrid.BackgroundColor = (Color)Application.Current.Resources["AppOrange"];

            bagButton = new Button
            {
                BackgroundColor = Color.Transparent,
                TextColor = (Color)Application.Current.Resources["AppBlue"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = FindResource("FontAwesomeSolid"),
                Text = "\uf0f2 VALIGIA",
            };

            bagButton.Clicked += BagButton_Clicked;
            // The bag tab is shown first, so its button starts disabled; the disabled button marks
            // the active tab and cannot be pressed again.
            bagButton.IsEnabled = false;

            tabGrid.Children.Add(bagButton, 0,0);

            itineraryButton = new Button
            {
                BackgroundColor = Color.Transparent,
                TextColor = (Color)Application.Current.Resources["AppBlue"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = FindResource("FontAwesomeSolid"),
                Text = "\uf0d0 ITINERARI",
            };
            itineraryButton.Clicked += ItineraryButton_Clicked;
            
            tabGrid.Children.Add(itineraryButton, 1, 0);


            mainStack = new StackLayout();
            mainStack.Children.Add(tabGrid);

            itemList = new ListView();
            itemList.SeparatorVisibility = SeparatorVisibility.None;
            bagItemTemplate = new BagItemDataTemplate(this);
            createTemplate = new CreatedItineraryDataTemplate(this);
            itemList.ItemTemplate = bagItemTemplate.getBagItemDataTemplate();
            // Each row is a fifth of the screen height, for example 800 gives rows of 160.
            itemList.RowHeight = App.ScreenHeight / 5;
            itemList.SetBinding(ListView.ItemsSourceProperty, "bag.items");

            mainStack.Children.Add(itemList);

            // mainLayout is assigned before setPageContent runs, so the base page already holds
            // the layout it is asked to show.
            mainLayout = mainStack;
            setPageContent("loading");
        }

        private void ItineraryButton_Clicked(object sender, EventArgs e)
        {
            // The source path and the template always change together, because the two lists hold
            // different kinds of rows.
            itemList.SetBinding(ListView.ItemsSourceProperty, "bag.createdItineraries");

            itemList.ItemTemplate = createTemplate.getCreatedItineraryDataTemplate();

            itineraryButton.IsEnabled = false;
            bagButton.IsEnabled = true;
        }

        private void BagButton_Clicked(object sender, EventArgs e)
        {
            itemList.SetBinding(ListView.ItemsSourceProperty, "bag.items");

            itemList.ItemTemplate = bagItemTemplate.getBagItemDataTemplate();

            itineraryButton.IsEnabled = true;
            bagButton.IsEnabled = false;
        }

        /// <summary>
        /// The view model is assigned as binding context again, and the login view is visible only
        /// while the user is not authenticated.
        /// </summary>
        public async void customOnAppearing()
        {
            this.boxLoading.IsVisible = true;

            BindingContext = viewModel;

            loginScrollView.IsVisible = !viewModel.applicationModel.authenticated;
            NavigationPage.SetHasBackButton(this, true);

            if (viewModel.applicationModel.authenticated)
            {
                // ConfigureAwait(true) resumes on the UI context, so the loading box can be hidden
                // safely after the fetch.
                await viewModel.getBag().ConfigureAwait(true);
                this.boxLoading.IsVisible = false;
            }
            else
            {
                // The loading box is hidden before the login starts so the login form is not
                // covered; the result arrives later through loginSuccess or loginFailed.
                this.boxLoading.IsVisible = false;
                this.performLogin(viewModel.applicationModel);

            }

        }

        protected override async void loginSuccess()
        {
            this.boxLoading.IsVisible = true;
            loginScrollView.IsVisible = false;
            // The list's binding to the view model's bag shows the rows, now and after every later
            // fetch, on whichever of the two tabs is active.
            await viewModel.getBag().ConfigureAwait(true);
            this.boxLoading.IsVisible = false;
        }

        protected override async void loginFailed()
        {
            // After the alert is dismissed, the page's grandparent is cast to BaseTabbedPage and
            // switched to its first tab, leaving this page.
            await DisplayAlert("Login Fallito", "Non puoi visualizzare la pagina se non hai effettuato il login", "OK").ConfigureAwait(true);
            ((BaseTabbedPage)Parent.Parent).SwitchToTab(0);
        }

        /// <summary>
        /// Nothing is deleted unless the user answers yes; the delete finishes before the refetch,
        /// so the list never shows the removed row again.
        /// </summary>
        public async void deleteItem(int id,string name)
        {
            bool isYes = await DisplayAlert("Sei sicuro di voler eliminare?", name, "Si", "No").ConfigureAwait(true);

            if (isYes)
            {
                this.boxLoading.IsVisible = true;
                await viewModel.deleteItem(id).ConfigureAwait(true);
                await viewModel.getBag().ConfigureAwait(true);
                this.boxLoading.IsVisible = false;
            }
        }

        /// <summary>
        /// Refetching the whole bag also refreshes createdItineraries, which the itinerary tab is
        /// bound to.
        /// </summary>
        public async void deleteItinerary(int id, string name)
        {
            bool isYes = await DisplayAlert("Sei sicuro di voler eliminare?", name, "Si", "No").ConfigureAwait(true);

            if (isYes)
            {
                this.boxLoading.IsVisible = true;
                await viewModel.deleteItinerary(id).ConfigureAwait(true);
                await viewModel.getBag().ConfigureAwait(true);
                this.boxLoading.IsVisible = false;
            }
        }

    }
}
