/*
 * The page is built in two stages. The constructor sets the view model as binding context and
 * leaves an empty stack inside a scroll view. The first OnAppearing loads the itinerary, and
 * createListOfDays fills the stack with the title, the activation controls for a bag item, one
 * accordion per day, the update button and the review section. Most texts and visibilities are
 * bound to view model properties by name, so the handlers only call the view model and toggle
 * boxLoading around the awaited call.
 */
using CalteZa.CustomControls;
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.Utils;
using CalteZa.ViewModel;
using System;
using Xamarin.Forms;

namespace CalteZa.Views
{
    /// <summary>
    /// A saved itinerary, one collapsible list of steps per day, and its reviews. Opened from the
    /// bag (with its BagItem) it can also be activated, and while active a tap on a step marks it
    /// visited or not; "AGGIORNA" sends the marks.
    /// </summary>
    public class ItineraryPage : BasePage
    {
        ItineraryViewModel itineraryViewModel;
        StackLayout mainStack;
        /// <summary>
        /// There is one ListView per day, in day order. A tapped list's index here is its 0-based
        /// day.
        /// </summary>
        ListView[] lists;
        /// <summary>
        /// The id is kept in both constructor branches because Review_Clicked needs it for the
        /// review query.
        /// </summary>
        int id;

        public ItineraryPage(int id, BagItem item)
        {
            if (item != null)
            {
                itineraryViewModel = new ItineraryViewModel(item);
            }
            else
            {
                itineraryViewModel = new ItineraryViewModel(id);
            }
            this.id = id;
            BindingContext = itineraryViewModel;
            Title = "ITINERARIO";

            mainStack = new StackLayout();
            ScrollView scroll = new ScrollView { Content = mainStack };
            // Proportional bounds of (0, 0, 1, 1) with all flags make the scroll view fill the
            // whole AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);
            mainLayout = new AbsoluteLayout { Children = { scroll } };

            // The days are built once the itinerary is loaded, on the first appearance.
            setPageContent("loading");
        }

        /// <summary>
        /// Loads the itinerary and its reviews the first time only; returning from a detail page
        /// keeps the page as it was.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // A loaded itinerary is the only guard; the days are never rebuilt, so a later
            // appearance keeps the same lists and marks.
            if (itineraryViewModel.itinerary != null)
            {
                return;
            }
            boxLoading.IsVisible = true;
            await itineraryViewModel.getItinerary();
            Title = itineraryViewModel.itinerary.alias;
            // The days are built before the reviews are fetched. The review list is already
            // created and bound to reviews.data, so the itinerary shows without waiting for the
            // reviews.
            createListOfDays();
            await itineraryViewModel.getReviews();
            boxLoading.IsVisible = false;
        }

        private void createListOfDays()
        {
            StackLayout titleLayout = new StackLayout { Padding = new Thickness(20, 0, 20, 20) };
            titleLayout.Children.Add(new Label
            {
                Text = itineraryViewModel.itinerary.alias,
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                FontSize = 30,
                HorizontalTextAlignment = TextAlignment.Center
            });
            Label dayLabel = new Label { FontAttributes = FontAttributes.Bold };
            // Binding paths are plain strings: a renamed view model property leaves the label
            // empty without any error.
            dayLabel.SetBinding(Label.TextProperty, "daysLabelText");
            titleLayout.Children.Add(dayLabel);
            mainStack.Children.Add(titleLayout);

            // Only an itinerary of the bag can be activated.
            if (itineraryViewModel.bagItem != null)
            {
                Label activationLabel = new Label
                {
                    FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                activationLabel.SetBinding(Label.TextProperty, "activationString");
                mainStack.Children.Add(activationLabel);

                Button activateButton = new Button { Margin = new Thickness(20, 5, 20, 20) };
                activateButton.SetBinding(Button.TextProperty, "activate_button_text");
                activateButton.Clicked += ActivateButton_Clicked;
                mainStack.Children.Add(activateButton);
            }

            // The lists are sized to the day count, and index i is titled "GIORNO i+1". For
            // example, 3 days give lists[0] to lists[2], titled GIORNO 1 to GIORNO 3.
            lists = new ListView[itineraryViewModel.days.Count];
            for (int i = 0; i < itineraryViewModel.days.Count; i++)
            {
                Accordion accordion = LayoutHelper.createAccordion("GIORNO " + (i + 1));
                accordion.IndicatorView = LayoutHelper.labelIcon("\uf077", 30, "AppBlue", "FontAwesomeSolid");

                lists[i] = new ListView
                {
                    ItemsSource = itineraryViewModel.days[i],
                    ItemTemplate = new StepDataTemplate(this).getPoiEventDataTemplate(),
                    RowHeight = (int)(App.ScreenHeight * 0.12) + 30,
                    SeparatorVisibility = SeparatorVisibility.None
                };
                // All day lists share one handler, which tells the days apart by the sender.
                lists[i].ItemTapped += ListView_ItemTapped;

                accordion.AccordionContentView = new StackLayout { Children = { lists[i] } };
                mainStack.Children.Add(accordion);
            }

            Button updateLogButton = new Button { Text = "AGGIORNA", Margin = new Thickness(20, 10, 20, 10) };
            updateLogButton.SetBinding(Button.IsVisibleProperty, "update_button_visibility");
            updateLogButton.Clicked += UpdateLogButton_Clicked;
            mainStack.Children.Add(updateLogButton);

            createReviewAccordion();
        }

        /// <summary>
        /// The review section: "Lascia la tua opinione" opens the form (filled with my review when
        /// I already wrote one), and the list of the itinerary's reviews.
        /// </summary>
        private void createReviewAccordion()
        {
            Accordion accordionReview = LayoutHelper.createAccordion("L'OPINIONE DEGLI UTENTI");
            accordionReview.IndicatorView = LayoutHelper.labelIcon("\uf077", 30, "AppBlue", "FontAwesomeSolid");
            StackLayout stackAccordion = new StackLayout();
            accordionReview.AccordionContentView = stackAccordion;
            mainStack.Children.Add(accordionReview);

            Button review = new Button { Text = "Lascia la tua opinione", HorizontalOptions = LayoutOptions.Center };
            review.SetBinding(Button.IsVisibleProperty, "buttonWriteReviewVisibility");
            review.Clicked += Review_Clicked;
            stackAccordion.Children.Add(review);

            StackLayout insertReviewStack = new StackLayout();
            // The form stays hidden until Review_Clicked sets writeReviewVisibility and hides the
            // write button, so the button and the form swap places.
            insertReviewStack.SetBinding(StackLayout.IsVisibleProperty, "writeReviewVisibility");

            ValutationGrid insertValutation = new ValutationGrid { HeightRequest = App.ScreenHeight * 0.05 };
            // The grid receives the view model directly, in addition to its binding on valutation.
            insertValutation.setItineraryViewModel(itineraryViewModel);
            insertValutation.SetBinding(ValutationGrid.ValutationProperty, "valutation");
            insertValutation.setEditable(true);
            insertReviewStack.Children.Add(insertValutation);

            Entry entry = new Entry { ClearButtonVisibility = ClearButtonVisibility.WhileEditing };
            entry.SetBinding(Entry.TextProperty, "myReviewContent");
            insertReviewStack.Children.Add(entry);

            Button addNewReview = new Button { Text = "Invia la recensione", HorizontalOptions = LayoutOptions.Center };
            addNewReview.Clicked += SendReview_Clicked;
            insertReviewStack.Children.Add(addNewReview);
            stackAccordion.Children.Add(insertReviewStack);

            // ScreenHeight / 5 is integer division here, so 802 gives rows of 160.
            ListView reviewList = new ListView
            {
                RowHeight = App.ScreenHeight / 5,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new ReviewDataTemplate(this).getReviewDataTemplate()
            };
            reviewList.SetBinding(ListView.ItemsSourceProperty, "reviews.data");
            reviewList.ItemTapped += ListViewReviews_ItemTapped;
            stackAccordion.Children.Add(reviewList);
        }

        /// <summary>
        /// While the itinerary is active, a tap marks the step visited, or not visited again.
        /// </summary>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps count only for a bag item whose activation_status is 1; any other status, or no
            // bag item, leaves the step unchanged.
            if (itineraryViewModel.bagItem == null || itineraryViewModel.bagItem.activation_status != 1)
            {
                return;
            }
            // The day is 0-based here while the log is 1-based. The third step of the second day
            // gives day 1 and ItemIndex 2, so the log is asked about visited(2, 3).
            int day = Array.IndexOf(lists, sender);
            PoiOrEvent step = (PoiOrEvent)e.Item;
            itineraryViewModel.visit(step, day, e.ItemIndex);
            // The check mark is read back from the log after visit, so the image always shows what
            // the log now records: apply.png when visited, and no image when not.
            step.visited_image = itineraryViewModel.bagItem.Log.visited(day + 1, e.ItemIndex + 1) ? "apply.png" : null;
        }

        private async void ActivateButton_Clicked(object sender, EventArgs e)
        {
            boxLoading.IsVisible = true;
            await itineraryViewModel.swapStatus();
            boxLoading.IsVisible = false;
        }

        private async void UpdateLogButton_Clicked(object sender, EventArgs e)
        {
            boxLoading.IsVisible = true;
            await itineraryViewModel.updateLog();
            boxLoading.IsVisible = false;
        }

        private async void Review_Clicked(object sender, EventArgs e)
        {
            boxLoading.IsVisible = true;
            // My review is fetched again on each press, with this page's id and the signed-in
            // user's token.
            Review myReview = await CaltezaAPI.GetMyReview(id, CaltezaType.ITINERARY, itineraryViewModel.applicationModel.auth.token);
            // The view model is told whether a review of mine already exists, and gets its id,
            // text and rating when it does.
            itineraryViewModel.updateReview = myReview != null;
            if (myReview != null)
            {
                itineraryViewModel.myReviewId = myReview.id;
                itineraryViewModel.myReviewContent = myReview.content;
                itineraryViewModel.valutation = myReview.feedback;
            }
            else
            {
                // Without a review of mine, the form starts empty with a rating of 1.
                itineraryViewModel.myReviewContent = "";
                itineraryViewModel.valutation = 1;
            }
            itineraryViewModel.writeReviewVisibility = true;
            itineraryViewModel.buttonWriteReviewVisibility = false;
            boxLoading.IsVisible = false;
        }

        private async void SendReview_Clicked(object sender, EventArgs e)
        {
            boxLoading.IsVisible = true;
            await itineraryViewModel.sendMyReview();
            boxLoading.IsVisible = false;
        }

        private async void ListViewReviews_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The items of the review list are assumed to be Review objects; the tapped one is
            // wrapped in a ReviewViewModel for the full page.
            await Navigation.PushAsync(new ExtendedReviewPage(new ReviewViewModel((Review)e.Item)));
        }
    }
}
