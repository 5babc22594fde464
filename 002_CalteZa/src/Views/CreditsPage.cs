/*
 * Builds a scrollable credits screen entirely in code: a close button sits above a stack with the
 * app name, a project description, an institutions image and a grid of partner logos with their
 * names. Everything goes into one outer stack inside a ScrollView, which is stretched over an
 * AbsoluteLayout. That layout is handed to the base page through mainLayout before setPageContent
 * is called. The close handler pops the page off the modal stack, so the page is meant to be
 * opened with a modal push.
 */
using System;
using FFImageLoading.Forms;
using CalteZa.Helper;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class CreditsPage : BasePage
    {
        private ScrollView scrollView;
        private StackLayout mainStackLayoutFirst;
        /// <summary>
        /// Root layout given to the base page; its only child is the scroll view, which covers its
        /// full area.
        /// </summary>
        private AbsoluteLayout mainAbsoluteLayout;
        private ImageButton btnClose;

        public CreditsPage()
        {

            // The close row and the content share this stack, so the close button scrolls away
            // with the content instead of staying pinned.
            mainStackLayoutFirst = new StackLayout(); //primo stacklayout principale

            // Thickness takes left, top, right, bottom: a 30 left indent and no right padding
            // here, because the inner stacks add their own right padding (30 for the header, 50
            // for the description).
            StackLayout mainStackLayout = new StackLayout() //stacklayout con la descrizione del progetto e i partner
            {
                Padding = new Thickness(30, 10, 0, 30),
                Spacing = 20,
            };

            StackLayout stackExit = new StackLayout()
            {
                Padding = new Thickness(30),
            };

            // The image button loads exit.png and is aligned to the start of its row, inside the
            // 30 padding of stackExit.
            btnClose = new ImageButton
            {
                Source = "exit.png",
                HorizontalOptions = LayoutOptions.Start,
            };
            // This handler is the page's own way back; it pops the modal page.
            btnClose.Clicked += BtnClose_Clicked;


            stackExit.Children.Add(btnClose);

            StackLayout stackMain = new StackLayout() // stacklayout che desrive calteza
            {
                Padding = new Thickness(0, 10, 30, 0),
            };
            // Fonts are looked up by resource key through the helper, so the keys OpenSansSemiBold
            // and OpenSansRegular must exist in the app resources.
            stackMain.Children.Add(new Label
            {

                Text = "CalteZa",
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                FontSize = 30,
                HorizontalTextAlignment = TextAlignment.Center
            });
            stackMain.Children.Add(new Label
            {
                Text = "Smart Tourism in Calabria",
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                FontSize = 25,
                HorizontalTextAlignment = TextAlignment.Center
            });

            StackLayout stackDescription = new StackLayout() //stacklayout con il testo del progetto e le istituzioni
            {
                Spacing = 30,
                Padding = new Thickness(0, 10, 50, 0)
            };

            stackDescription.Children.Add(new Label
            {
                Text = "Il progetto SmartìCal rientra tra i progetti finanziati dal Programma Operativo Nazionale (PON) Imprese e Competitività 2014-2020 che ha l’intento di promuovere l’innovazione e accrescere la competitività delle piccole e medie imprese del Mezzogiorno, in un’ottica di riequilibrio territoriale e di convergenza Mezzogiorno-Centro-Nord.",
                FontFamily = Helper.Helper.FindResource("OpenSansRegular"),
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
            });
            // CachedImage comes from FFImageLoading and loads the bundled institutions.png,
            // centred under the description text.
            stackDescription.Children.Add(new CachedImage
            {
                Source = "institutions.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            });



            Label partnersLabel = new Label // label "I partner del Progetto"
            {
                Text = "I partner del Progetto",
                FontFamily = Helper.Helper.FindResource("OpenSansSemiBold"),
                FontSize = 25,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Two star columns split the width 0.3 to 0.7: with 300 units free, logos get 90 and
            // names 210. The three 1* rows split the height equally.
            Grid stackPartners = new Grid() //griglia dei partner del progetto (immagini a sinistra e label a destra)
            {
                Padding = new Thickness(0, 10, 0, 10),
            };
            stackPartners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            stackPartners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
            stackPartners.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            stackPartners.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            stackPartners.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Children.Add(view, column, row) puts each logo in column 0 and its name in column 1
            // of the same row. AspectFill fills the cell and crops the overflow.
            CachedImage dalnerelImage = new CachedImage { Source = "dalnerel.png", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFill };
            Label dalnerelText = new Label { Text = "Dalnerel s.r.l.", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
            stackPartners.Children.Add(dalnerelImage, 0, 0);
            stackPartners.Children.Add(dalnerelText, 1, 0);


            CachedImage daldetiaImage = new CachedImage { Source = "daldetia.png", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFill };
            Label daldetiaText = new Label { Text = "nordaVo s.r.l.", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
            stackPartners.Children.Add(daldetiaImage, 0, 1);
            stackPartners.Children.Add(daldetiaText, 1, 1);

            CachedImage pririnexImage = new CachedImage { Source = "pririnex.png", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFill };
            Label pririnexText = new Label { Text = "Università degli Studi di Milano-Pririnex", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
            stackPartners.Children.Add(pririnexImage, 0, 2);
            stackPartners.Children.Add(pririnexText, 1, 2);

            // The order of these adds is the top-to-bottom order on screen.
            mainStackLayout.Children.Add(stackMain);
            mainStackLayout.Children.Add(stackDescription);
            mainStackLayout.Children.Add(partnersLabel);
            mainStackLayout.Children.Add(stackPartners);


            mainStackLayoutFirst.Children.Add(stackExit);
            mainStackLayoutFirst.Children.Add(mainStackLayout);

            // The ScrollView lets the long description and the partner grid scroll on short
            // screens.
            scrollView = new ScrollView()
            {
                Content = mainStackLayoutFirst
            };

            mainAbsoluteLayout = new AbsoluteLayout();
            // mainLayout is assigned before setPageContent runs, so the base page receives the
            // finished layout.
            mainLayout = mainAbsoluteLayout;
            // Proportional bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All make the scroll view
            // fill the absolute layout at any size.
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);
            mainAbsoluteLayout.Children.Add(scrollView);

            setPageContent("loading");
        }

        /// <summary>
        /// PopModalAsync removes the top page of the modal stack, so this expects the credits page
        /// to be that page.
        /// </summary>
        private async void BtnClose_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
