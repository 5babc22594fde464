/*
 * Shows the steps of an indoor route as a list whose rows come from the shortest path of the graph
 * wrapped by ItineraryIndoorViewModel. A header with a close button and a title scrolls with the
 * list. Closing pops the page as a modal.
 */
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.ViewModel;
using System;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class ItineraryIndoorPage : BasePage
    {
        ListView itineraryIndoorList;
        ItineraryIndoorViewModel viewModel;

        public ItineraryIndoorPage(RGraph rGraph, Building building)
        {
            viewModel = new ItineraryIndoorViewModel(rGraph);
            BindingContext = viewModel;

            itineraryIndoorList = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None
            };

            // The path graph.shortestPath is resolved on the view model. If either part is null,
            // the list stays empty.
            itineraryIndoorList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "graph.shortestPath");

            itineraryIndoorList.ItemTemplate = new ItineraryIndoorTemplate().template;

            itineraryIndoorList.ItemTapped += ItineraryIndoorList_ItemTapped;
            // Lets each row take the height its ItineraryIndoorTemplate content needs instead of
            // one fixed row height.
            itineraryIndoorList.HasUnevenRows = true;
            itineraryIndoorList.BackgroundColor = (Color)Application.Current.Resources["LightGrayBackground"];



            Grid gridTitle = new Grid { HeightRequest = 50 };
            // A 30-unit column holds the close button, and the title fills the remaining width,
            // centred in it.
            gridTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
            gridTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ImageButton closeButton = new ImageButton {  Source = "exit.png"  };
            closeButton.Clicked += Close_Clicked;
            Label titleLabel = new Label
            {
                Text = "Segui il percorso",
                TextColor = Color.White,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            gridTitle.BackgroundColor = (Color)Application.Current.Resources["Primary"];
            gridTitle.Children.Add(closeButton, 0, 0);
            gridTitle.Children.Add(titleLabel, 1, 0);


            // Set as the list header, so the title bar scrolls away with the rows instead of
            // staying fixed.
            itineraryIndoorList.Header = gridTitle;

            StackLayout content = new StackLayout();;
            content.Children.Add(itineraryIndoorList);
            mainLayout = content;
            setPageContent("loading");

        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private void ItineraryIndoorList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}
