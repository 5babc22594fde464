/*
 * Shows a list of buildings inside the BasePage shell, rendering each row with the building
 * variant of StructureElementTemplate.
 */
using FFImageLoading.Forms;
using CalteZa.Helper;
using CalteZa.Models;
using CalteZa.ViewModel;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class BuildingList : BasePage
    {
        ListView buildingList;
        public BuildingList(List<Building> buildings)
        {

            buildingList = new ListView();

            buildingList.ItemsSource = buildings;
            buildingList.ItemTemplate = new StructureElementTemplate(StructureElementType.BUILDING).template;
            buildingList.SeparatorVisibility = SeparatorVisibility.None;

            buildingList.ItemSelected += BuildingList_ItemSelected;

            // mainLayout has to be set before setPageContent, which places it in the root layout.
            mainLayout = new StackLayout()
            {
                Children =
                {
                    buildingList
                }
            };

            setPageContent("loading");
        }

        /// <summary>
        /// Clears the selection after each tap so the same row can be chosen again; clearing raises
        /// ItemSelected with a null item, which the null check sends back early.
        /// </summary>
        private async void BuildingList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            boxLoading.IsVisible = true;
            if (((ListView)sender).SelectedItem == null)
                return;
            ((ListView)sender).SelectedItem = null;

            boxLoading.IsVisible = false;
        }
    }
}
