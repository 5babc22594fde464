/*
 * Walks through buildings, floors and rooms so the user can pick a start room and then a
 * destination room for an indoor route. Each choice opens another StructureElementList one level
 * down, passing on isStart and the chosen building. At room level the start pass stores App.source
 * and opens the building's floors again for the destination pass. The destination pass stores
 * App.destination, builds a graph and asks CaltezaAPI for it, then opens ItineraryIndoorPage or
 * goes back to the root if the service gives null.
 */
using System;
using System.Collections.Generic;

using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.Utils;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class StructureElementList<T> : BasePage
    {
        ListView elementList;
        StructureElementType elementType;
        bool isStart;
        Building building;
        /// <summary>
        /// building can be null for the first, building-level list, because it is taken from the
        /// selection at that level.
        /// </summary>
        public StructureElementList(List<T> list, StructureElementType type,bool isStart, Building building = null)
        {
            elementType = type;
            this.isStart = isStart;
            this.building = building;

            Title = "Lasciati guidare";

            elementList = new ListView();
            elementList.ItemsSource = list;
            elementList.ItemTemplate = new StructureElementTemplate(type).template;
            elementList.SeparatorVisibility = SeparatorVisibility.None;
            // Nine rows fit on one screen: a height of 810 gives rows of 90.
            elementList.RowHeight = App.ScreenHeight / 9;

            
            var labelTitle = new Label
            {
                TextColor = Color.White,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            elementList.ItemSelected += OnItemSelected;

            Grid header = new Grid
            {
                HeightRequest = App.ScreenHeight/15
            };

            // Green means the start is being picked and orange means the destination is being
            // picked.
            if(this.isStart)
            {
                labelTitle.Text = "Dove sei adesso";
                header.BackgroundColor = Color.Green;
            }
            else
            {
                labelTitle.Text = "Dove vuoi andare";
                header.BackgroundColor = Color.Orange;
            }

            header.Children.Add(labelTitle,0,0);
            elementList.Header = header;

            mainLayout = new StackLayout { Children ={
                                                       elementList
                                                     }};

            setPageContent("loading");
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            boxLoading.IsVisible = true;

            if (((ListView)sender).SelectedItem == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;

            switch (elementType)
            {
                case StructureElementType.BUILDING:
                    var selectedBuilding = (Building)e.SelectedItem;
                    // A building with no floors opens nothing and leaves the user on this list.
                    if(selectedBuilding.floors.Count == 0)
                    {
                        boxLoading.IsVisible = false;
                        return;
                    }
                    await Navigation.PushAsync(new StructureElementList<Floor>(selectedBuilding.floors, StructureElementType.FLOOR,isStart, selectedBuilding));
                    break;

                case StructureElementType.FLOOR:
                    var selectedFloor = (Floor)e.SelectedItem;
                    if(selectedFloor.rooms.Count == 0)
                    {
                        boxLoading.IsVisible = false;
                        return;
                    }
                    // The building from this list is passed on, because the floor has no link back
                    // to it here.
                    await Navigation.PushAsync(new StructureElementList<Room>(selectedFloor.rooms, StructureElementType.ROOM, isStart, building));
                    break;

                case StructureElementType.ROOM:
                    
                    var selectedRoom = (Room)e.SelectedItem;
                    if(isStart)
                    {
                        App.source = selectedRoom.id;
                        await DisplayAlert("Messaggio", "Seleziona la stanza di destinazione", "OK");
                        // The destination pass starts over at this building's floors, with isStart
                        // set to false.
                        await Navigation.PushAsync(new StructureElementList<Floor>(building.floors, StructureElementType.FLOOR, false, building));
                    }
                    else
                    {
                        App.destination = selectedRoom.id;
                        // The first argument is false, and the route runs from the stored start
                        // room to this room.
                        var graph = building.createGraph(false, App.source, App.destination);
                        await DisplayAlert("Messaggio", "Ok, ottieni il percoraso da seguire", "OK");

                        // A null result from GetGraph is treated as the service being unavailable.
                        if (await CaltezaAPI.GetGraph(graph) == null)
                        {
                            await DisplayAlert("Errore", "Servizio non disponibile", "OK");
                            await Navigation.PopToRootAsync();
                        }
                        else
                        {
                            await Navigation.PushModalAsync(new ItineraryIndoorPage(graph,building));
                        }
                    }
                    break;
            }
            boxLoading.IsVisible = false;
        }
    }
}
