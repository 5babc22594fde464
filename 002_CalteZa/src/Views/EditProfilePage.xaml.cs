/*
 * Builds a profile page whose only visible part is a logged-in block: a name label and a logout
 * button, both bound by path. The block is shown or hidden by the applicationModel.authenticated
 * binding. Each constructor creates an EditProfileViewModel, fills a scroll view inside an
 * AbsoluteLayout, hands that layout to the base page as mainLayout, and then calls setPageContent.
 */
using CalteZa.ViewModel;
using Xamarin.Forms;

namespace CalteZa.Views
{
    public class EditProfilePage : BasePage
    {
        private EditProfileViewModel editProfileViewModel;
        private AbsoluteLayout absLayout;
        private ScrollView scroll;
        private StackLayout stackScroll;

        /// <summary>
        /// The email and password go straight to the view model. Only this constructor binds
        /// boxLoading's visibility to "loading", and it does so after setPageContent has run.
        /// </summary>
        public EditProfilePage(string email, string password)
        {
            Title = "Benvenuto";
            scroll = new ScrollView();
            stackScroll = new StackLayout();
            scroll.Content = stackScroll;
            editProfileViewModel = new EditProfileViewModel(email, password);
            absLayout = new AbsoluteLayout();
            createLoggedFormView();
            mainLayout = absLayout;



            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);
            absLayout.Children.Add(scroll);
            setPageContent("loading");
            this.boxLoading.SetBinding(IsVisibleProperty, "loading");
        }

        /// <summary>
        /// Same layout as the other constructor, but the view model is made without credentials and
        /// boxLoading gets no visibility binding.
        /// </summary>
        public EditProfilePage()
        {
            Title = "Benvenuto";
            scroll = new ScrollView();
            stackScroll = new StackLayout();
            scroll.Content = stackScroll;
            editProfileViewModel = new EditProfileViewModel();
            absLayout = new AbsoluteLayout();
            createLoggedFormView();
            mainLayout = absLayout;
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);
            absLayout.Children.Add(scroll);
            setPageContent("loading");
        }

        private void createLoggedFormView()
        {
            StackLayout loggedFormView = new StackLayout();
            // The whole block's IsVisible follows applicationModel.authenticated, so the name and
            // the logout button appear and hide together.
            loggedFormView.SetBinding(IsVisibleProperty, "applicationModel.authenticated");
            Label nameLabel = new Label
            {
                TextColor = Color.Black
            };
            // The literal "prova" is replaced once the binding on the next line resolves against a
            // binding context.
            nameLabel.Text = "prova";
            nameLabel.SetBinding(Label.TextProperty, "applicationModel.me.user_data.name");
            loggedFormView.Children.Add(nameLabel);


            Button logoutButton = new Button { Text = "LOGOUT" };
            // The button runs whatever command the "logout" path resolves to.
            logoutButton.SetBinding(Button.CommandProperty, "logout");
            loggedFormView.Children.Add(logoutButton);
            stackScroll.Children.Add(loggedFormView);
        }

    }
}
