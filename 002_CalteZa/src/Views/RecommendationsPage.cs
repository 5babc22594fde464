using CalteZa.Helper;
using CalteZa.ViewModel;
using Xamarin.Forms;

namespace CalteZa.Views
{
    /// <summary>
    /// The places the recommender suggests to the signed-in user, one card each.
    /// </summary>
    public class RecommendationsPage : BasePage
    {
        RecommendationsViewModel recommendationsViewModel;

        public RecommendationsPage()
        {
            Title = "SUGGERIMENTI";

            ListView recommendationList = new ListView
            {
                ItemTemplate = new RecommendationDataTemplate().template,
                RowHeight = (int)(App.ScreenHeight * 0.15) + 30,
                SeparatorVisibility = SeparatorVisibility.None
            };
            recommendationList.SetBinding(ListView.ItemsSourceProperty, "Recommendations");

            AbsoluteLayout.SetLayoutBounds(recommendationList, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(recommendationList, AbsoluteLayoutFlags.All);
            mainLayout = new AbsoluteLayout { Children = { recommendationList } };

            setPageContent("loading");

            // The view model starts loading at once and shows the page's loading box meanwhile.
            recommendationsViewModel = new RecommendationsViewModel(this);
            BindingContext = recommendationsViewModel;
        }
    }
}
