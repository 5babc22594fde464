/*
 * Defines a tourplan page whose constructor sets the title and hands an empty AbsoluteLayout to
 * BasePage as its layout. Its helpers build one toggle button, hidden add button and hidden list
 * per day, plus one card for each selected POI or event showing an image, name, rating and add
 * button. createListOfDays reads viewModel, daysStack and both command fields, so all of them must
 * be set before it is called. CreateTourplan and loginSuccess both save through the view model and
 * push a TourplanPage, and performLogin runs instead when the user is not authenticated.
 */
using System;
using System.Windows.Input;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class CreateTourplanPage : BasePage
    {
        private CreateItineraryViewModel viewModel;
        private AbsoluteLayout abs;
        private ListView[] lists;
        private Button[] buttons;
        private Button[] addButtons;
        private ICommand buttonListClicked;
        private ICommand addOnDayClicked;
        private StackLayout daysStack;
        private StackLayout poiSelectedStack;
        private ScrollView scroll;
        public CreateTourplanPage()
        {
            abs = new AbsoluteLayout();
            Title = "CREA TOURPLAN";
            mainLayout = abs;
            setPageContent("loading");
        }

        private void createListOfDays()
        {
            lists = new ListView[viewModel.days.Count];
            buttons = new Button[viewModel.days.Count];
            addButtons = new Button[viewModel.days.Count];

            for (int i = 0; i < viewModel.days.Count; i++)
            {
                buttons[i] = new Button();
                // Labels here are 0-based: index 0 shows "GIORNO 0".
                buttons[i].Text = "GIORNO " + i;
                addButtons[i] = new Button();
                addButtons[i].Text = "AGGIUNGI TAPPA";
                // Each add button and list starts hidden, so only the day buttons show at first.
                addButtons[i].IsVisible = false;
                lists[i] = new ListView();
                lists[i].ItemsSource = viewModel.days[i];
                lists[i].RowHeight = (int)(App.ScreenHeight*0.2);
                var template = new PoiEventDataTemplate(this);
                lists[i].ItemTemplate = template.getPoiEventDataTemplate(false);
                lists[i].IsVisible = false;
                //Hack per mettere la binding della lista nel campo di command param
                buttons[i].BindingContext = lists[i];
                // The day index is passed to the command that the day button runs.
                buttons[i].CommandParameter = i;
                buttons[i].Command = buttonListClicked;
                addButtons[i].CommandParameter = i;
                addButtons[i].Command = addOnDayClicked;
                daysStack.Children.Add(buttons[i]);
                daysStack.Children.Add(addButtons[i]);
                daysStack.Children.Add(lists[i]);
            }
        }

        private void createListOfPoi()
        {
            // Cards are created once per item present at build time, in the order of
            // PoiOrEventSelected.
            for (int i = 0; i < viewModel.applicationModel.PoiOrEventSelected.Count; i++)
            {
                PoiOrEvent poi = viewModel.applicationModel.PoiOrEventSelected[i];
                StackLayout cardLayout = new StackLayout(){BackgroundColor = (Color)Application.Current.Resources["White"], Padding = new Thickness(10) };
                Frame cardFrame = new Frame() { VerticalOptions = LayoutOptions.FillAndExpand };
                cardFrame.CornerRadius = 10;
                cardFrame.Padding = new Thickness(5);
                cardFrame.BorderColor = ((Color) Application.Current.Resources["Primary"]);
                Grid cardGrid = new Grid(){BackgroundColor = Color.White};
                cardGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                // The image column has a fixed width of 15% of screen height; for example, 800
                // gives 120. The other two columns split the remaining space 70/30.
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(App.ScreenHeight*0.15) });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.7,GridUnitType.Star) });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.3,GridUnitType.Star) });
                
                //-------- SECONDA COLONNA ------------ //
                Grid titleValutationGrid = new Grid();
                // The name takes the 40% row and the rating the first 30% row; the third row
                // receives no child.
                titleValutationGrid.RowDefinitions.Add(new RowDefinition(){Height = new GridLength(0.4,GridUnitType.Star)});
                titleValutationGrid.RowDefinitions.Add(new RowDefinition(){Height = new GridLength(0.3,GridUnitType.Star)});
                titleValutationGrid.RowDefinitions.Add(new RowDefinition(){Height = new GridLength(0.3,GridUnitType.Star)});
                // "NESSUN POI" is only an initial text that is replaced by poi.name further down.
                var poiName = new Label(){TextColor = (Color)Application.Current.Resources["Primary"],Text = "NESSUN POI", VerticalOptions = LayoutOptions.CenterAndExpand};
                titleValutationGrid.Children.Add(poiName,0,0);
                ValutationGrid valutation = new ValutationGrid();
                titleValutationGrid.Children.Add(valutation,0,1);
                
                AbsoluteLayout firstColumExt = new AbsoluteLayout();
                Frame imageFrame = new Frame(){VerticalOptions = LayoutOptions.FillAndExpand,HorizontalOptions = LayoutOptions.FillAndExpand};
                imageFrame.CornerRadius = 5;
                imageFrame.Padding = new Thickness(3);
                // CachedImage shows loading.gif while the image loads and keeps the aspect ratio
                // inside the frame.
                var image = new CachedImage(){LoadingPlaceholder = "loading.gif",Aspect = Aspect.AspectFit};
                imageFrame.Content = image;
                AbsoluteLayout.SetLayoutBounds(imageFrame,new Rectangle(0,0,1,1));
                AbsoluteLayout.SetLayoutFlags(imageFrame,AbsoluteLayoutFlags.All);
                firstColumExt.Children.Add(imageFrame);
                Button addButton = new Button();
                addButton.ImageSource = "add.png";    
                // The button carries the card's item as its command parameter.
                addButton.CommandParameter = poi;
                cardGrid.Children.Add(firstColumExt,0,0);
                cardGrid.Children.Add(titleValutationGrid,1,0);
                cardGrid.Children.Add(addButton,2,0);
                // When icon is null, no image source is set and only a console message is written.
                if (poi.icon != null)
                {
                    image.Source = poi.icon.path;
                }
                else
                {
                    Console.WriteLine("NO IMAGE");
                }

                poiName.Text = poi.name;
                // The item's average feedback is handed to the ValutationGrid for display.
                valutation.Valutation = poi.ave_feedback;
                cardFrame.Content = cardGrid;
                cardLayout.Children.Add(cardFrame);
                poiSelectedStack.Children.Add(cardLayout);
            }
            
        }
        
        private void CreateTourplan(object sender, EventArgs e)
        {
            if (viewModel.applicationModel.authenticated)
            {
                // saveItinerary is not awaited here, so the TourplanPage push starts without
                // waiting for the save to finish.
                viewModel.saveItinerary();
                Navigation.PushAsync(new TourplanPage(0,null));
            }
            else
            {
                performLogin(viewModel.applicationModel);
            }
        }

        protected override void loginSuccess()
        {
            viewModel.saveItinerary();
            Navigation.PushAsync(new TourplanPage(0, null));
        }
    }
}
