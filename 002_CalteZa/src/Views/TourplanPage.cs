/*
 * Shows an itinerary as one collapsible section per day, each holding a list of visits. From it
 * the user can open a visit's detail page, mark a visit as visited, activate or deactivate the
 * plan, save a newly created plan, or update the log. An id of 0 means a plan being created, and
 * any other id loads an existing one; that choice decides which buttons appear. The constructor
 * builds only the scroll container and the title block, and each OnAppearing fetches or creates
 * the plan through TourplanViewModel before createListOfDays rebuilds the content from
 * daysCollection.
 */
using CalteZa.CustomControls;
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.ViewModel;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class TourplanPage : BasePage
    {
        TourplanViewModel viewModel;
        StackLayout daysStack;
        StackLayout mainStack;
        ScrollView scroll;
        int id;
        AbsoluteLayout abs;
        ListView[] lists;
        Accordion[] accordions;
        ICommand buttonListClicked;
        StackLayout titleLayout;
        /// <summary>
        /// A non-null bagItem gives the view model an existing item; without one it starts empty.
        /// The id is kept because OnAppearing and createListOfDays branch on whether it is 0.
        /// </summary>
        public TourplanPage(int id, BagItem bagItem)
        {
            if (bagItem != null) {
                viewModel = new TourplanViewModel(bagItem);
            }
            else {
                viewModel = new TourplanViewModel();
            }
            this.id = id;
            BindingContext = viewModel;
            mainStack = new StackLayout();
            abs = new AbsoluteLayout();
            // This is a placeholder title; OnAppearing replaces it once the plan has loaded.
            Title = "TOURPLAN : ";

            daysStack = new StackLayout();
            scroll = new ScrollView();

            // Built once and reused by every rebuild. It holds the alias title and the day-count
            // label, and for a saved plan it also gets an activation label.
            titleLayout = new StackLayout() { Padding = new Thickness(20,0,20,20) };
               Label titlelabel = new Label
               {
                   FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                   FontSize = 30,
                   HorizontalTextAlignment = TextAlignment.Center
               };
               titlelabel.SetBinding(Label.TextProperty, "applicationModel.itineraryAlias");
               titleLayout.Children.Add(titlelabel);

               Label dayLabel = new Label()
               {
                   FontAttributes = FontAttributes.Bold
               };
               dayLabel.SetBinding(Label.TextProperty, "daysLabelText");
               titleLayout.Children.Add(dayLabel);

            this.BindingContext = this.viewModel;

            // Toggles the list at index key and hides every other list. For example, with three
            // days and key 1, list 1 flips its visibility while lists 0 and 2 are hidden. The key
            // must be a boxed int, or the cast throws.
            buttonListClicked = new Command((key) =>
            {
                int ix = (int)key;
                for(int i = 0; i < lists.Length; i++)
                {
                    if (i == ix)
                    {
                        bool isVisible = lists[ix].IsVisible;
                        lists[ix].IsVisible = !isVisible;
                    }
                    else
                    {
                        lists[i].IsVisible = false;
                    }
                }
            });

            scroll.Content = mainStack;
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);

            abs.Children.Add(scroll);

            this.mainLayout = abs;

            setPageContent("loading");
        }

        /// <summary>
        /// Rebuilds all page content from the current daysCollection. It clears both stacks first,
        /// so calling it on every appearance replaces the controls instead of duplicating them.
        /// </summary>
        private void createListOfDays()
        {
            // Both arrays are sized to the total number of days, but only days with at least one
            // visit get a list and an accordion. The entries for empty days stay null.
            lists = new ListView[viewModel.daysCollection.Count];
            accordions = new Accordion[viewModel.daysCollection.Count];

            daysStack.Children.Clear();
            mainStack.Children.Clear();

            // An empty tour shows only the two message labels and returns before the title,
            // buttons and day sections are added.
            if (viewModel.emptyTour)
            {
                StackLayout noContentLayout = new StackLayout() { Padding = new Thickness(20, 30, 20, 40) };
                Label noContentMainText = new Label {
                    Text = AppResources.EMPTY_TOURPLAN_TITLE,
                    FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                    FontSize = 30,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Label noContentSubText = new Label
                {
                    Text = AppResources.EMPTY_TOURPLAN_SUBTITLE,
                    FontSize = 25,
                    FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                noContentLayout.Children.Add(noContentMainText);
                noContentLayout.Children.Add(noContentSubText);
                mainStack.Children.Add(noContentLayout);

                return;
            }

            // titleLayout is kept across rebuilds, so the activation label is added to it once.
            if (id != 0 && titleLayout.Children.Count == 2)
            {
                Label activationLabel = new Label {
                    FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                    FontSize = 30,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                activationLabel.SetBinding(Label.TextProperty, "activationString");
                titleLayout.Children.Add(activationLabel);
            }

            mainStack.Children.Add(titleLayout);

            Button activate_button = new Button() { Margin = new Thickness(20, 5, 20, 20) };
            activate_button.SetBinding(Button.TextProperty, "activate_button_text");
            activate_button.Clicked += ActivateButton_Clicked;


            // The activate button appears only for a saved plan, where id is not 0; its text comes
            // from the view model.
            if (id != 0)
            {
                mainStack.Children.Add(activate_button);
            }
            mainStack.Children.Add(daysStack);
            for (int i = 0; i < viewModel.daysCollection.Count; i++)
            {
                if (viewModel.daysCollection[i].Count > 0)
                {

                    // The header gives the day number counted from 1, followed by the departure
                    // date shifted by the day index. For example, index 2 gives GIORNO 3 and the
                    // departure date plus two days, formatted as day/month/year.
                    accordions[i] = LayoutHelper.createAccordion("GIORNO " + (i + 1)+ " - " + viewModel.applicationModel.departureDate.AddDays(i).ToString("dd/MM/yyyy"));
                    accordions[i].IndicatorView = LayoutHelper.labelIcon("\uf077", 30, "AppBlue", "FontAwesomeSolid");

                    StackLayout listlayout = new StackLayout();
                    accordions[i].AccordionContentView = listlayout;
                    lists[i] = new ListView();
                    lists[i].ItemsSource = viewModel.daysCollection[i];
                    // Each row is a fifth of the screen height, truncated to an int; on a screen
                    // 800 units high that is 160.
                    lists[i].RowHeight = (int)(App.ScreenHeight * 0.2);
                    
                    VisitDataTemplate visitTemplate = new VisitDataTemplate(this);
                    visitTemplate.setAsItineraryStep();

                    lists[i].ItemTemplate = visitTemplate.getVisitDataTemplate();

                    lists[i].SeparatorVisibility = SeparatorVisibility.None;
                    lists[i].ItemTapped += ListView_ItemTapped;
                    daysStack.Children.Add(accordions[i]);
                    listlayout.Children.Add(lists[i]);
                }
            }

            if (id == 0) //if it's a creation page, then add a button to save it in the bag.
            {
                Button saveInBagButton = new Button {Text = "SALVA IN VALIGIA" };
                saveInBagButton.Clicked += SaveTourplan;
                mainStack.Children.Add(saveInBagButton);
            }


            // This button is added whenever the tour is not empty; whether it shows is left to the
            // view model's update_button_visibility flag.
            Button updateLogButton = new Button { Text = "AGGIORNA", Margin = new Thickness(20, 10, 20, 10) };
            updateLogButton.SetBinding(Button.IsVisibleProperty, "update_button_visibility");
            updateLogButton.Clicked += UpdateLogButton_Clicked;

            mainStack.Children.Add(updateLogButton);
        }

        private void UpdateLogButton_Clicked(object sender, EventArgs e)
        {
            viewModel.updateLog();
        }

        /// <summary>
        /// Branches on the bag item's activation status. When it is 1, the user chooses between
        /// opening the detail and marking the visit. Otherwise the tap opens the detail page at
        /// once, as a POI when extraData is a Poi and as an event for anything else.
        /// </summary>
        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Visit v = (Visit) e.Item;
            if (viewModel.bagItem != null && viewModel.bagItem.activation_status == 1)
            {
                bool openDetail = await DisplayAlert("Seleziona azione", "", "Apri dettaglio", "Contrassegna come visitato");
                if (openDetail)
                {
                    // In this branch only Poi items navigate, so choosing the detail for any other
                    // kind of item does nothing.
                    if (v.poi.extraData.GetType() == typeof(Poi))
                    {
                        Poi p = v.poi.extraData;
                        await Navigation.PushAsync(new PoiEventPage(p.id, CaltezaType.POI));
                    }
                }
                else
                {
                    // Finds the day whose list raised the tap by comparing sender with each entry.
                    // The null entries for empty days never match.
                    for (int i = 0; i<lists.Length; ++i)
                    {
                        if (sender.Equals(lists[i]))
                        {
                            viewModel.visit(v.poi.extraData, i, e.ItemIndex);
                            // The log is queried with one-based day and position, so the first
                            // visit of the first day is (1, 1). A visited entry shows apply.png;
                            // otherwise the image is cleared.
                            v.visited_image = viewModel.bagItem.Log.visited(i + 1, e.ItemIndex + 1) ? "apply.png" : "";
                            break;
                        }
                    }
                }
            }
            else
            {
                if (v.poi.extraData.GetType() == typeof(Poi))
                {
                    Poi p = v.poi.extraData;
                    await Navigation.PushAsync(new PoiEventPage(p.id, CaltezaType.POI));
                    return;
                }
                else
                {
                    PoiOrEvent ev = v.poi.extraData;
                    await Navigation.PushAsync(new PoiEventPage(ev.id, CaltezaType.EVENT));
                }
            }
        }

        /// <summary>
        /// Saving requires an authenticated user. Otherwise performLogin is called, and the save is
        /// left to the loginSuccess override.
        /// </summary>
        private async void SaveTourplan(object sender, EventArgs e)
        {
            if (viewModel.applicationModel.authenticated)
            {
                await viewModel.saveTourplan();
                TabbedPage mainTab = Application.Current.MainPage as TabbedPage;
                mainTab.CurrentPage = mainTab.Children[1];
            }
            else
            {
                performLogin(viewModel.applicationModel);
            }
        }

        /// <summary>
        /// Saves the plan, then switches the main TabbedPage to its second child, but only when
        /// saveTourplan reports success.
        /// </summary>
        protected async override void loginSuccess()
        {
            if (await viewModel.saveTourplan())
            {
                TabbedPage mainTab = Application.Current.MainPage as TabbedPage;
                mainTab.CurrentPage = mainTab.Children[1];
            }
        }

        /// <summary>
        /// Status 1 calls deActivate and any other value calls activate, so the button toggles the
        /// plan. The loading box stays visible while the call is awaited.
        /// </summary>
        private async void ActivateButton_Clicked(object sender, EventArgs e)
        {
            boxLoading.IsVisible = true;
            if (viewModel.bagItem.activation_status == 1) await viewModel.deActivate();
            else await viewModel.activate();
            boxLoading.IsVisible = false;
        }

        /// <summary>
        /// Runs on every appearance, so returning to the page either refetches the saved plan (id
        /// not 0) or creates a new one (id 0). It then rebuilds the lists, with the loading box
        /// visible throughout.
        /// </summary>
        protected async override void OnAppearing()
        {
            boxLoading.IsVisible = true;
            if (id != 0)
            {
                await viewModel.getTourplan(id);
            }
            else
            {
                await viewModel.createTourplan();
            }
            this.Title = "VISITA PIANIFICATA : " + viewModel.applicationModel.itineraryAlias;
            createListOfDays();
            boxLoading.IsVisible = false;
        }
    }
}
