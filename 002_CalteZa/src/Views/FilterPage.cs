/*
 * Builds the explore filter screen in code. It is a scrolling column with a header and a place
 * search box. The search box holds an around-me button, a distance slider and a suggestion list.
 * Below it come collapsible sections for dates, types and categories, then the apply and clear
 * buttons, plus a recommendations button when applicationModel.authenticated is set. Most controls
 * bind to the ExploreViewModel returned by getIstance, so the user's choices are held by that view
 * model rather than by this page. The constructor creates the scroll, stack and template objects
 * before createLayoutFilterPage fills them. Button, list and entry handlers only forward to
 * view-model methods such as saveFilter, clearFilter and placeSelected.
 */
using CalteZa.CustomControls;
using CalteZa.Helper;
using CalteZa.ViewModel;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class FilterPage : BasePage
    {
        /// <summary>
        /// Wraps stackScroll, which in turn holds stack, so the whole form scrolls as one column.
        /// </summary>
        ScrollView scroll;
        Layout<View> absLayout;
        ListView categoriesList;
        /// <summary>
        /// Set as the BindingContext, so every binding path in the layout, such as placeText,
        /// distance or typeList, resolves against this object.
        /// </summary>
        ExploreViewModel viewModel;
        ListView placeList;
        StackLayout stack;
        Entry placeEntry;
        StackLayout stackScroll;
        Accordion accordionCategory;
        Accordion accordionType;
        CollectionView cvCategory;
        CollectionView cvType;
        CategoryDataTemplate categoryDataTemplate;

        public FilterPage()
        {
            viewModel = ExploreViewModel.getIstance();
            BindingContext = viewModel;
            // Created before the layout is built because createLayoutFilterPage asks it for the
            // item templates of both collection views.
            this.categoryDataTemplate = new CategoryDataTemplate(this);
            this.Title = AppResources.EXPLORE;

            scroll = new ScrollView();
            stackScroll = new StackLayout();
            stackScroll.BackgroundColor = (Color)Application.Current.Resources["LightGray"];
            scroll.Content = stackScroll;

            absLayout = new AbsoluteLayout();
            stack = new StackLayout();
            stack.Orientation = StackOrientation.Vertical;

            // Must run after stack and stackScroll exist, because it fills stack and then appends
            // it to stackScroll.
            createLayoutFilterPage();
            mainLayout = absLayout;

            // With AbsoluteLayoutFlags.All the bounds 0,0,1,1 are read as proportions, so the
            // scroll view fills the whole absolute layout.
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);
            absLayout.Children.Add(scroll);

            setPageContent("loading");
        }


        /// <summary>
        /// Fills stack from top to bottom. Only placeEntry, placeList, the type and category
        /// accordions and their collection views are kept in fields; every other control is local.
        /// </summary>
        private void createLayoutFilterPage()
        {
            stack.Padding = new Thickness(0, 5, 0, 10);

            //Header filter page
            StackLayout stackHeader = new StackLayout
            {
                Padding = new Thickness(20, 30, 20, 20)
            };
            stackHeader.Children.Add(new Label
            {
                Text = "Filtra la ricera",
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                FontSize = 30,
                HorizontalTextAlignment = TextAlignment.Center
            });
            stackHeader.Children.Add(new Label
            {
                Text = "Seleziona le tue preferenze per una ricerca personalizzata",
                FontSize = 25,
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                HorizontalTextAlignment = TextAlignment.Center
            });
            stack.Children.Add(stackHeader);
            //End header filter page

            //Search box place
            StackLayout placeBox = new StackLayout
            {
                Padding = new Thickness(20, 15, 20, 5),
                BackgroundColor = (Color)Application.Current.Resources["LightGray"]
            };

            Label searchByPlaceAndAroundMeLabel = new Label
            {
                Text = AppResources.searchByPlaceAndAroundMeLabel,
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                TextColor = (Color)Application.Current.Resources["AppBlue"],
                BackgroundColor = (Color)Application.Current.Resources["LightGray"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            placeBox.Children.Add(searchByPlaceAndAroundMeLabel);

            // Typing updates placeText, because Entry text binds two-way by default. Each change
            // also reaches placeTextChanged through the handler.
            placeEntry = new Entry
            {
                Placeholder = "Digita un luogo",
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                PlaceholderColor = Color.Black,
                TextColor = Color.Black
            };
            placeEntry.TextChanged += PlaceEntry_TextChanged;
            placeEntry.SetBinding(Entry.TextProperty, "placeText");
            // Leaving the entry sets placeListVisibility to false, which hides the suggestion list
            // bound to it below.
            placeEntry.Unfocused += PlaceEntry_Unfocused;
            placeBox.Children.Add(placeEntry);

            StackLayout stackButton = new StackLayout
            {
                Padding = new Thickness(0, 20, 0, 20)
            };

            Button aroundMeButton = new Button
            {
                Text = AppResources.aroundMeLabel,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = App.ScreenWidth - 20,
                CornerRadius = 11,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            aroundMeButton.Clicked += AroundMe_Clicked;
            stackButton.Children.Add(aroundMeButton);
            placeBox.Children.Add(stackButton);


            Label distanceSelectionLabel = new Label
            {
                Text =  AppResources.distanceSelectionLabel,
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                TextColor = (Color)Application.Current.Resources["AppBlue"],
                Padding = new Thickness(20, 20, 20, 20)
            };
            // The label and gridBox both bind to isActiveSlider, so the distance controls appear
            // and disappear together.
            distanceSelectionLabel.SetBinding(IsVisibleProperty, "isActiveSlider");
            placeBox.Children.Add(distanceSelectionLabel);

            Grid gridBox = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["LightGray"],
                Padding = new Thickness(20, 20, 20, 20)
            };
            // The star weights 0.7 and 0.3 split the width 70/30 between slider and readout. For
            // 300 units of content that gives 210 and 90.
            gridBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
            gridBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            gridBox.SetBinding(IsVisibleProperty, "isActiveSlider");

            // The slider keeps any value bound through distance within 0.5 to 100. The number
            // shown beside it comes from distanceKM, not from the slider itself.
            Slider distanceSlider = new Slider
            {
                Maximum = 100,
                Minimum = 0.5
            };
            distanceSlider.SetBinding(Slider.ValueProperty, "distance");
            gridBox.Children.Add(distanceSlider, 0, 0);

            Label distanceLabel = new Label
            {
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                TextColor = (Color)Application.Current.Resources["AppBlue"]
            };
            distanceLabel.HorizontalTextAlignment = TextAlignment.Center;
            distanceLabel.SetBinding(Label.TextProperty, "distanceKM");
            gridBox.Children.Add(distanceLabel, 1, 0);

            placeBox.Children.Add(gridBox);


            placeList = new ListView();
            placeList.BackgroundColor = Color.Orange;
            DataTemplate dataTemplate = new DataTemplate(typeof(TextCell));
            dataTemplate.SetValue(TextCell.TextColorProperty, Color.Black);
            // The path "." shows each item itself as the cell text, so the text is each item's
            // string form.
            dataTemplate.SetBinding(TextCell.TextProperty, ".");
            placeList.ItemTemplate = dataTemplate;
            // Height is half the screen width and each row a tenth of it, so about five rows show
            // at once. On a 400-wide screen the list is 200 high with 40-unit rows.
            placeList.HeightRequest = (App.ScreenWidth * 0.5);
            placeList.RowHeight = (int)(App.ScreenWidth * 0.1);
            placeList.SetBinding(ListView.ItemsSourceProperty, "placeList");
            placeList.SetBinding(IsVisibleProperty, "placeListVisibility");
            // The handler passes on the tapped row's index rather than the item, so the index
            // refers to the order of placeList in the view model.
            placeList.ItemTapped += PlaceList_ItemTapped;
            placeBox.Children.Add(placeList);

            
            stack.Children.Add(placeBox);
            //End Serach box place

            //Search box date
            Accordion accordionDate = LayoutHelper.createAccordion(AppResources.searchByDate);
            // The same icon label from the FontAwesomeSolid font serves as the indicator on every
            // accordion.
            accordionDate.IndicatorView = LayoutHelper.labelIcon("\uF077", 30, "AppBlue", "FontAwesomeSolid");

            Label startDateLabel = new Label
            {
                TextColor = Color.Black,
                Text = AppResources.searchStartDate,
                HeightRequest = 50
            };

            StackLayout stackDate = new StackLayout();
            stackDate.Padding = new Thickness(5, 5, 5, 10);
            stackDate.Orientation = StackOrientation.Horizontal;

            DatePicker startDatePicker = new DatePicker
            {
                HeightRequest = 50,
                Format = "dd-MM-yyyy"
            };
            // The earliest start date is the moment the page was built. This limit is set once and
            // is not bound.
            startDatePicker.MinimumDate = DateTime.Now;
            startDatePicker.SetBinding(DatePicker.DateProperty, "startDate");

            Label endDateLabel = new Label
            {
                TextColor = Color.Black,
                Text = AppResources.searchEndDate,
                HeightRequest = 50
            };

            DatePicker endDatePicker = new DatePicker {
                Format = "dd-MM-yyyy" ,
                HeightRequest = 50
                };
            endDatePicker.SetBinding(DatePicker.DateProperty, "endDate");
            // The end picker's lower limit is bound to minimumDate, so the view model decides how
            // early an end date may be, and the picker keeps its date at or above that limit.
            endDatePicker.SetBinding(DatePicker.MinimumDateProperty, "minimumDate");

            stackDate.Children.Add(startDateLabel);
            stackDate.Children.Add(startDatePicker);
            stackDate.Children.Add(endDateLabel);
            stackDate.Children.Add(endDatePicker);

            accordionDate.AccordionContentView = stackDate;

            stack.Children.Add(accordionDate);

            //End search box date

            //Search box type
            accordionType = LayoutHelper.createAccordion(AppResources.searchByType);
            accordionType.IndicatorView = LayoutHelper.labelIcon("\uF077", 30, "AppBlue", "FontAwesomeSolid");

            StackLayout stackType = new StackLayout();
            stackType.BackgroundColor = (Color)Application.Current.Resources["LightGray"];
            stackType.Padding = new Thickness(5, 5, 5, 10);
            // Half the screen height, truncated to whole units, gives the collection view a fixed
            // area inside the accordion.
            stackType.HeightRequest = (int)(App.ScreenHeight * 0.5);

            this.cvType = new CollectionView
            {
                BackgroundColor = (Color)Application.Current.Resources["LightGray"]
            };
            this.cvType.SetBinding(ItemsView.ItemsSourceProperty, "typeList");
            // Two columns, filled row by row.
            this.cvType.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 2 };
            // The type and category lists both take their templates from the one
            // CategoryDataTemplate instance built with this page.
            this.cvType.ItemTemplate = categoryDataTemplate.getCategoryDataTemplate();
            stackType.Children.Add(cvType);

            accordionType.AccordionContentView = stackType;

            stack.Children.Add(accordionType);
            //End Search box Type


            //Search box category
            accordionCategory = LayoutHelper.createAccordion(AppResources.searchByCategory);
            accordionCategory.IndicatorView = LayoutHelper.labelIcon("\uF077", 30, "AppBlue", "FontAwesomeSolid");

            StackLayout stackCategory = new StackLayout();
            stackCategory.BackgroundColor = (Color)Application.Current.Resources["LightGray"];
            stackCategory.Padding = new Thickness(5, 5, 5, 10);
            stackCategory.HeightRequest = (int)(App.ScreenHeight * 0.5);

            cvCategory = new CollectionView
            {
                BackgroundColor = (Color)Application.Current.Resources["LightGray"]
            };
            // This path is capitalised, unlike the others. It must match the view-model property
            // name exactly, because a wrong binding path just leaves the list empty without an
            // error.
            this.cvCategory.SetBinding(ItemsView.ItemsSourceProperty, "Categories");   
            this.cvCategory.ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 2 };
            this.cvCategory.ItemTemplate = categoryDataTemplate.getCategoryDataTemplate();
            stackCategory.Children.Add(cvCategory);

            accordionCategory.AccordionContentView = stackCategory;

            stack.Children.Add(accordionCategory);
            //End Search box category


            //Bottom
            StackLayout stackBottom = new StackLayout
            {
                Padding = new Thickness(20, 20, 20, 20)
            };

            ImageButton applyButton = new ImageButton { Source = "search.png" };
            applyButton.Clicked += ApplyButton_Clicked;
            applyButton.HeightRequest = 100;
            applyButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
            applyButton.VerticalOptions = LayoutOptions.CenterAndExpand;

            Button clearFilter = new Button
            {
                Text = "PULISCI FILTRI",
                FontAttributes = FontAttributes.Bold,
                WidthRequest = App.ScreenWidth - 20,
                CornerRadius = 11,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = (Color)Application.Current.Resources["DarkGray"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            clearFilter.Clicked += ClearFilterButton_Clicked;

            // Only the apply button goes straight into stack. The other buttons sit in
            // stackBottom, which is added after it, so they appear below.
            stack.Children.Add(applyButton);


            // Checked once, when the page is built. A later sign-in or sign-out does not add or
            // remove this button.
            if (((App)Application.Current).applicationModel.authenticated)
            {
                Button recommendationsFilter = new Button
                {
                    Text = AppResources.suggestionSystemLabel.ToUpper(),
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = App.ScreenWidth - 20,
                    CornerRadius = 11,
                    HorizontalOptions = LayoutOptions.Center,
                };
                recommendationsFilter.Clicked += BtnRecommenderSystem_Clicked;

                stackBottom.Children.Add(recommendationsFilter);
            }

            stackBottom.Children.Add(clearFilter);

            stack.Children.Add(stackBottom);

            //end Bottom



            stackScroll.Children.Add(stack);

        }

        /// <summary>
        /// Pushes the recommendations page onto the current navigation stack, above this page.
        /// </summary>
        private async void BtnRecommenderSystem_Clicked(object sender, EventArgs e)
        {
           await Navigation.PushAsync(new RecommendationsPage());
        }

        /// <summary>
        /// Assigning fresh templates makes both collection views rebuild their item views from the
        /// template. The view model then clears its filter values.
        /// </summary>
        private void ClearFilterButton_Clicked(object sender, EventArgs e)
        {
            this.cvType.ItemTemplate = categoryDataTemplate.getCategoryDataTemplate();
            this.cvCategory.ItemTemplate = categoryDataTemplate.getCategoryDataTemplate();
            viewModel.clearFilter();
        }

        /// <summary>
        /// Saves the filter in the view model first, then returns to the previous page. The pop is
        /// not awaited.
        /// </summary>
        private void ApplyButton_Clicked(object sender, EventArgs e)
        {
            viewModel.saveFilter();
            Navigation.PopAsync();
        }

        private void AroundMe_Clicked(object sender, EventArgs e)
        {
            viewModel.aroundMeClicked();
        }

        private void PlaceEntry_Unfocused(object sender, FocusEventArgs e)
        {
            viewModel.placeListVisibility = false;
        }

        /// <summary>
        /// Hands the row position to the view model, which resolves the chosen place from its own
        /// list.
        /// </summary>
        private void PlaceList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            viewModel.placeSelected(e.ItemIndex);
        }

        private async void PlaceEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.placeTextChanged();
        }

        /// <summary>
        /// Shows and then at once hides the inherited loading box, so the box is hidden each time
        /// the page appears.
        /// </summary>
        protected async override void OnAppearing()
        {
            boxLoading.IsVisible = true;
            boxLoading.IsVisible = false;

        }

    }
}
