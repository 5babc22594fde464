/*
 * Builds an itinerary editor with one collapsible section per day of the view model, and a second
 * panel for picking stops from the application model's selected points of interest and events.
 * Tapping a day's add button stores that day's index and swaps the scroll view out of mainStack
 * for the picking panel. Tapping an item in that panel either opens its detail page or adds it to
 * the stored day and swaps the scroll view back. The back button, the hardware back key and a
 * completed add all restore the day view. Saving needs an authenticated application model;
 * otherwise performLogin runs first.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using CalteZa.CustomControls;
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.ViewModel;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class CreateItineraryPage : BasePage
    {
        /// <summary>
        /// Supplies the day collections, the stored day index and the add, remove and save
        /// operations that every handler in this page calls.
        /// </summary>
        private CreateItineraryViewModel viewModel;
        private AbsoluteLayout abs;
        /// <summary>
        /// Index i of lists, addButtons and accordions all belong to day i of viewModel.days, and
        /// createListOfDays fills all three in that order.
        /// </summary>
        private ListView[] lists;
        private Button[] addButtons;
        private ICommand buttonListClicked;
        private ICommand addOnDayClicked;
        private StackLayout daysStack;
        private StackLayout poiSelectedStack;
        private Accordion[] accordions;
        private ScrollView scroll;
        private StackLayout mainStack;
        private StackLayout fullStack;
        public CreateItineraryPage()
        {
            abs = new AbsoluteLayout();
            Title = "CREA ITINERARIO";
            viewModel = new CreateItineraryViewModel();
            daysStack = new StackLayout();
            poiSelectedStack = new StackLayout();

            BindingContext = viewModel;
            // Toggles the chosen day's list and add button together and hides every other day; for
            // example, with day 1 open and key 1, all lists and buttons end up hidden.
            buttonListClicked = new Command<object>((key) =>
            {
                // The command parameter is a boxed int, so the cast must unbox to exactly int.
                int chosen = (int) key;
                for (int i = 0; i < lists.Length; i++)
                {
                    if (i == chosen)
                    {
                        var state = lists[chosen].IsVisible;
                        lists[chosen].IsVisible = !state;
                        addButtons[chosen].IsVisible = !state;
                    }
                    else
                    {
                        lists[i].IsVisible = false;
                        addButtons[i].IsVisible = false;
                    }
                }
            });
            addOnDayClicked = new Command<object>((key) =>
            {
                int position = (int) key;
                // SelectedList_ItemTapped later adds the chosen stop to this day, so the index has to
                // be stored before the selection view is shown.
                viewModel.clickedDay = position;
                // The panels are swapped inside mainStack rather than navigating, so the page, its
                // day lists and the stored index stay alive while the user picks a stop.
                mainStack.Children.Remove(scroll);
                mainStack.Children.Add(poiSelectedStack);
                // The navigation back arrow is hidden while the picking panel shows, so leaving
                // the panel goes through the back button or OnBackButtonPressed, which both
                // restore the day view.
                NavigationPage.SetHasBackButton(this, false);
            });
            StackLayout stackTitles = new StackLayout()
            {
                Padding = new Thickness(20, 30, 20, 40)
            };
            Label titleLabel = new Label()
            {
                Text = "Crea il tuo itinerario",
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                FontSize = 30,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            Label subtitleLabel = new Label()
            {
                Text = "Aggiungi i punti di interesse che vuoi visitare",
                FontSize = 25,
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            stackTitles.Children.Add(titleLabel);
            stackTitles.Children.Add(subtitleLabel);
            daysStack.Children.Add(stackTitles);
            // Days are built before the save button is added, so the save button sits below the
            // last day section in daysStack.
            createListOfDays();
            createListOfPoi();
            Button saveButton = new Button()
            {
                Text = "SALVA",
                Margin = new Thickness(20,10,20,10)
            };
            saveButton.Clicked += SaveItinerary;
            daysStack.Children.Add(saveButton);
            scroll = new ScrollView();
            scroll.Content = daysStack;
            mainStack = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(daysStack,new Rectangle(0,0,1,1));
            AbsoluteLayout.SetLayoutFlags(daysStack,AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(poiSelectedStack,new Rectangle(0,0,1,1));
            AbsoluteLayout.SetLayoutFlags(poiSelectedStack,AbsoluteLayoutFlags.All);
            mainStack.Children.Add(scroll);
            // mainStack is handed to BasePage as mainLayout before setPageContent is called.
            mainLayout = mainStack;
            setPageContent("loading");
        }

        private void createListOfDays()
        {
            lists = new ListView[viewModel.days.Count];
            accordions = new Accordion[viewModel.days.Count];
            addButtons = new Button[viewModel.days.Count];

            for (int i = 0; i < viewModel.days.Count; i++)
            {
                // Day labels are 1-based: index 0 shows "GIORNO 1".
                accordions[i] = LayoutHelper.createAccordion("GIORNO "+(i+1));
                accordions[i].IndicatorView = LayoutHelper.labelIcon("\uf077",30,"AppBlue","FontAwesomeSolid");
                StackLayout accordionStack = new StackLayout();
                accordions[i].AccordionContentView = accordionStack;
                addButtons[i] = new Button()
                {
                    Margin = new Thickness(20,10,20,10)
                };
                addButtons[i].Text = "AGGIUNGI TAPPA";
                lists[i] = new ListView();
                lists[i].ItemsSource = viewModel.days[i];
                // Row height is 20% of screen height, truncated to an int; for example, a height
                // of 800 gives 160.
                lists[i].RowHeight = (int)(App.ScreenHeight*0.2);
                var template = new PoiEventDataTemplate(this);
                lists[i].ItemTemplate = template.getPoiEventDataTemplate(false);
                lists[i].ItemTapped += ListView_ItemTapped;
                // The day index is the parameter addOnDayClicked reads to choose which day
                // receives the next stop.
                addButtons[i].CommandParameter = i;
                addButtons[i].Command = addOnDayClicked;
                daysStack.Children.Add(accordions[i]);
                accordionStack.Children.Add(addButtons[i]);
                accordionStack.Children.Add(lists[i]);
            }
        }

        private void createListOfPoi()
        {
            Button back = new Button()
            {
                Text = "TORNA INDIETRO",
                Margin = new Thickness(20,10,20,10)
            };
            back.Clicked += BackButton_Clicked;
            poiSelectedStack.Children.Add(back);
            ListView selectedList = new ListView();
            // The picking list shows the application model's selected collection itself, not a
            // copy built here.
            selectedList.ItemsSource = viewModel.applicationModel.PoiOrEventSelected;
            var template =  new PoiEventDataTemplate(this);
            selectedList.ItemTemplate = template.getPoiEventDataTemplate(false);
            selectedList.RowHeight = (int)(App.ScreenHeight*0.2);
            selectedList.ItemTapped += SelectedList_ItemTapped;
            poiSelectedStack.Children.Add(selectedList);
        }
        
        private void BackButton_Clicked(object sender, EventArgs e)
        {
            mainStack.Children.Add(scroll);
            mainStack.Children.Remove(poiSelectedStack);
            NavigationPage.SetHasBackButton(this, true);
        }
        
        private async void SelectedList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // DisplayAlert returns true for the accept button "Apri dettaglio" and false for
            // "Aggiungi".
            if(await DisplayAlert("Seleziona azione","","Apri dettaglio","Aggiungi"))
            {
                //DETTAGLIO
                if (e.Item.GetType() == typeof(Poi))
                {
                    var p = (Poi) e.Item;
                    // PushAsync is not awaited here, so the handler ends while navigation is still
                    // in progress.
                    Navigation.PushAsync(new PoiEventPage(p.id,CaltezaType.POI));
                }
                else
                {
                    var p = (Event) e.Item;
                    Navigation.PushAsync(new PoiEventPage(p.id,CaltezaType.EVENT));
                }
            }
            else
            {
                // The item goes into the day whose index addOnDayClicked stored in clickedDay.
                viewModel.addPoiToDay((PoiOrEvent) e.Item);
                mainStack.Children.Remove(poiSelectedStack);
                mainStack.Children.Add(scroll);
                // The receiving day's list is hidden and shown again right after the add, and it
                // ends up visible when the day view returns.
                lists[viewModel.clickedDay].IsVisible = false;
                lists[viewModel.clickedDay].IsVisible = true;
                NavigationPage.SetHasBackButton(this, true);
            }
        }
          private async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if(await DisplayAlert("Seleziona azione","","Apri dettaglio","Rimuovi"))
            {
                //DETTAGLIO
                if (e.Item.GetType() == typeof(Poi))
                {
                    var p = (Poi) e.Item;
                    await Navigation.PushAsync(new PoiEventPage(p.id,CaltezaType.POI));
                }
                else
                {
                    var p = (Event) e.Item;
                    await Navigation.PushAsync(new PoiEventPage(p.id,CaltezaType.EVENT));
                }
            }
            else
            {
                // The day is found by comparing the sender with each day list, and e.ItemIndex is
                // the position inside that day; the loop returns after the first match.
                for (int i = 0; i < lists.Length; i++)
                {
                    if (sender.Equals(lists[i]))
                    {
                        viewModel.removeFromDay(i,e.ItemIndex );
                        return;
                    }
                }

            }
        }

        private async void SaveItinerary(object sender, EventArgs e)
        {
            if (viewModel.applicationModel.authenticated)
            {
                // The save is awaited before the main TabbedPage switches to its second tab.
                await viewModel.saveItinerary();
                TabbedPage target = App.Current.MainPage as TabbedPage;
                target.CurrentPage = target.Children[1];
            }
            else
            {
                performLogin(viewModel.applicationModel);
            }
        }

        /// <summary>
        /// Performs the same save and tab switch as the authenticated branch of SaveItinerary.
        /// </summary>
        protected async override void loginSuccess()
        {
            await viewModel.saveItinerary();
            TabbedPage target = App.Current.MainPage as TabbedPage;
            target.CurrentPage = target.Children[1];
            Navigation.NavigationStack.ToList().Clear();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so only the picking panel closes;
            // otherwise the default back handling runs.
            if (mainStack.Children.Contains(poiSelectedStack))
            {
                mainStack.Children.Add(scroll);
                mainStack.Children.Remove(poiSelectedStack);
                NavigationPage.SetHasBackButton(this, true);
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
