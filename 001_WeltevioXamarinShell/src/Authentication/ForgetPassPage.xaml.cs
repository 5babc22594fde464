/*
 * Lays out a password-recovery page whose main grid switches between a roomy arrangement and a
 * compact one while either of its two entry fields has focus. Handlers are attached to the
 * entries' focus events when the page appears and detached when it disappears. Android replaces
 * the grid's whole row collection, while iOS rewrites the heights of the existing rows in place
 * and toggles the header label. The page's Navigation is handed to the view model set as binding
 * context.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Weltevio.Xamarin.Shell.Authentication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgetPassPage : ContentPage
    {
        /// <summary>
        /// Ten-row layout for when no entry has focus: a fixed 40-unit first row, then 122 star
        /// units shared by the rest, so with 650 units of grid height row 2 gets 40/122 of the
        /// remaining 610, that is 200.
        /// </summary>
        private readonly RowDefinitionCollection _defaultRowDefinitionCollection;
        private readonly RowDefinitionCollection _softInputRowDefinitionCollection;
        public ForgetPassPage()
        {
            _defaultRowDefinitionCollection = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(8, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(40, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(7, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(18, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(13, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(13, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(13, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
            };
            // Compact layout for when an entry has focus: rows 1, 7, 8 and 9 collapse, rows 5 and
            // 6 size to their content, row 3 is fixed at 5, and rows 2 and 4 split what is left 5
            // to 3.
            _softInputRowDefinitionCollection = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(0) },
                new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(0) },
                new RowDefinition { Height = new GridLength(0) },
                new RowDefinition { Height = new GridLength(0) } ,
            };
            // InitializeComponent must run first because it creates MainGrid and LabelHeader,
            // which ResetLayout uses.
            InitializeComponent();
            ResetLayout(true);
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new ForgetPassPageViewModel(Navigation);
        }
        private void ResetLayout(bool firstLoad = false)
        {
            // The first load assigns the ten-row default on every platform, so the later iOS edits
            // by index 0 to 9 always find ten rows.
            if (Device.RuntimePlatform == Device.Android || firstLoad)
                MainGrid.RowDefinitions = _defaultRowDefinitionCollection;
            else if (Device.RuntimePlatform == Device.iOS)
            {
                LabelHeader.IsVisible = true;
                // On iOS the current row objects are edited in place rather than the collection
                // being swapped, and these values undo the ones InputFocused set.
                MainGrid.RowDefinitions[0].Height = new GridLength(40);
                MainGrid.RowDefinitions[1].Height = new GridLength(8, GridUnitType.Star);
                MainGrid.RowDefinitions[2].Height = new GridLength(40, GridUnitType.Star);
                MainGrid.RowDefinitions[3].Height = new GridLength(7, GridUnitType.Star);
                MainGrid.RowDefinitions[4].Height = new GridLength(18, GridUnitType.Star);
                MainGrid.RowDefinitions[5].Height = new GridLength(13, GridUnitType.Star);
                MainGrid.RowDefinitions[6].Height = new GridLength(13, GridUnitType.Star);
                MainGrid.RowDefinitions[7].Height = new GridLength(13, GridUnitType.Star);
                MainGrid.RowDefinitions[8].Height = new GridLength(5, GridUnitType.Star);
                MainGrid.RowDefinitions[9].Height = new GridLength(5, GridUnitType.Star);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Detaching these in OnDisappearing keeps each handler attached once, since the page
            // can appear again.
            EntryUsername.Focused += InputFocused;
            EntryMobile.Focused += InputFocused;
            EntryUsername.Unfocused += InputUnfocused;
            EntryMobile.Unfocused += InputUnfocused;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            EntryUsername.Focused -= InputFocused;
            EntryMobile.Focused -= InputFocused;
            EntryUsername.Unfocused -= InputUnfocused;
            EntryMobile.Unfocused -= InputUnfocused;
        }
        private void InputFocused(object sender, EventArgs args)
        {
            // On platforms other than Android and iOS neither branch runs and the layout stays
            // unchanged.
            if (Device.RuntimePlatform == Device.Android)
                MainGrid.RowDefinitions = _softInputRowDefinitionCollection;
            else if (Device.RuntimePlatform == Device.iOS)
            {
                LabelHeader.IsVisible = false;
                // Fixed heights here replace the star sizing, and rows 1, 7, 8 and 9 collapse to
                // zero.
                MainGrid.RowDefinitions[0].Height = new GridLength(30);
                MainGrid.RowDefinitions[1].Height = new GridLength(0);
                MainGrid.RowDefinitions[2].Height = new GridLength(140);
                MainGrid.RowDefinitions[3].Height = new GridLength(45);
                MainGrid.RowDefinitions[4].Height = new GridLength(50);
                MainGrid.RowDefinitions[5].Height = new GridLength(50);
                MainGrid.RowDefinitions[6].Height = new GridLength(50);
                MainGrid.RowDefinitions[7].Height = new GridLength(0);
                MainGrid.RowDefinitions[8].Height = new GridLength(0);
                MainGrid.RowDefinitions[9].Height = new GridLength(0);
            }
        }
        /// <summary>
        /// Called without firstLoad, so the platform checks in ResetLayout choose how the layout is
        /// restored.
        /// </summary>
        private void InputUnfocused(object sender, EventArgs args) => ResetLayout();
    }
}
