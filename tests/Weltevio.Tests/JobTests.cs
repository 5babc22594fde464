using System.Reflection;
using FormsHost;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Pages;
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.CRM.Facility;
using Weltevio.Xamarin.ISGR.Complaints;
using Weltevio.Xamarin.Shell;
using Weltevio.Xamarin.Shell.Authentication;
using Weltevio.Xamarin.Shell.Desktop;
using Xamarin.Essentials;
using Xunit;
using static Weltevio.Tests.PhoneSession;

namespace Weltevio.Tests
{
    /// <summary>
    /// What the shell does for its user, each done as its user does it on the phone's screen
    /// against the server stand-in.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Start_shows_the_public_menu_tiles_on_the_desktop_right_to_left()
        {
            using (var phone = new PhoneSession())
            {
                var desktop = phone.Do("show");

                // In the default language the desktop header carries the [RTL] marker. Only the
                // public tiles are present; EmployeeSalary appears only after a suitable sign-in.
                Assert.StartsWith("=== DesktopDetailPage [RTL] ===", desktop);
                foreach (var name in new[] { "News", "Facility", "IssarWebSite", "Golzar", "Invitation" })
                    Assert.Contains(Field(name), desktop);
                Assert.DoesNotContain(Field("EmployeeSalary"), desktop);
            }
        }

        [Fact]
        public void No_menu_shows_the_empty_list_and_a_failed_call_the_disconnect_page()
        {
            // With no menu from the server the screen shows the cloud image of the empty list.
            // With the network off the app opens on DisconnectPage. Each session sits in its own
            // using block, so the first is disposed before the second starts.
            using (var phone = new PhoneSession(serverPath: "/none"))
                Assert.Contains("image \"Image_Cloud.png\"", phone.Do("show"));
            using (var phone = new PhoneSession(network: false))
                Assert.IsType<DisconnectPage>(phone.Page);
        }

        [Fact]
        public void Sign_in_with_a_second_factor_typed_then_by_sms_shows_the_person_and_their_menu()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("123456", "Pass1234", sendCode: false);
                // Cancelling on the second-factor page leaves no login response, so the next
                // attempt starts from the login form again.
                phone.Do("tap " + FieldsResource.Cancel);
                Assert.Null(Global.LoginResponse);

                phone.Do("back");
                phone.SignIn("123456", "Pass1234", sendCode: false);
                phone.Do("type EntrySecondFactor 1", "tap " + FieldsResource.Submit);
                // A wrong code only raises InvalidSecondFactor and stays on the page, so after the
                // popup is dismissed the real code from phone.Code can still arrive by SMS.
                Assert.Equal(ErrorMessageResource.InvalidSecondFactor, phone.Alert);
                phone.Do("answer 1");
                // A successful second factor lands on the side menu, which shows Logout, the
                // person's name and their photo as a stream image.
                var sideMenu = phone.Do("sms " + phone.Code);

                Assert.Contains(Field("Logout"), sideMenu);
                Assert.Contains("علی رضایی", sideMenu);
                Assert.Contains("image \"StreamImageSource\"", sideMenu);
                var desktop = phone.Do("menu");
                // The signed-in desktop carousel has two pages, against one after sign-out.
                Assert.Contains("carousel 1/2", desktop);
                Assert.Contains(Field("EmployeeSalary"), desktop);
            }
        }

        [Fact]
        public void Fingerprint_sign_in_replays_the_stored_credential()
        {
            using (var phone = new PhoneSession())
            {
                phone.Do("fingerprint on", "menu", "tap " + FieldsResource.LoginTitle, "tap Image_Fingerprint.png", "fingerprint ok");
                // Before any ordinary login no credential is stored, so the fingerprint path only
                // raises NoOauthToken. The ordinary login that follows stores the credential.
                Assert.Equal(ErrorMessageResource.NoOauthToken, phone.Alert);
                phone.Do("answer 1", "type EntryUsername 123456", "type EntryPassword Pass1234", "tap " + FieldsResource.Login, "back");

                // Restarting within the same session keeps the stored credential, so the
                // fingerprint now replays it and reaches the second-factor page.
                phone.Start();
                phone.Do("fingerprint on", "menu", "tap " + FieldsResource.LoginTitle, "tap Image_Fingerprint.png", "fingerprint ok");
                Assert.IsType<SecondFactorPage>(phone.Page);
                phone.Do("sms " + phone.Code);
                Assert.True(Global.IsLoginSuccessful);
            }
        }

        [Fact]
        public void A_forced_password_change_follows_the_second_factor_and_its_cancel_signs_out()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("345678", "Pass3456");
                Assert.IsType<ChangePasswordPage>(phone.Page);

                // Cancelling the forced change signs the user out and brings back the login title.
                Assert.Contains(FieldsResource.LoginTitle, phone.Do("tap " + FieldsResource.Cancel));
                Assert.False(Global.IsLoginSuccessful);
            }
        }

        [Fact]
        public void Change_password_shows_the_servers_refusal_then_stores_the_new_password()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("234567", "Pass2345");
                phone.Do("tap " + FieldsResource.ChangePassword, "type EntryOldPassword Wrong999",
                    "type EntryNewPassword New12345", "type EntryNewPasswordConfirm New12345", "tap " + FieldsResource.Submit);
                // A wrong old password is refused by the server, and the refusal is shown with the
                // Login2 text.
                Assert.Equal(ErrorMessageResource.Login2, phone.Alert);

                // Only the old password is retyped, so the new password entries must keep their
                // values across the popup.
                phone.Do("answer 1", "type EntryOldPassword Pass2345", "tap " + FieldsResource.Submit);
                Assert.IsNotType<ChangePasswordPage>(phone.Page);
                // After the change, secure storage holds the username and the new password joined
                // by a colon.
                Assert.Equal("234567:New12345", SecureStorage.GetAsync("oauth_token").Result);
            }
        }

        [Fact]
        public void Forgotten_password_asks_the_question_checks_the_mobile_and_returns_to_login()
        {
            using (var phone = new PhoneSession())
            {
                phone.Do("menu", "tap " + FieldsResource.LoginTitle, "tap " + FieldsResource.ForgetPassword);
                Assert.Contains(ErrorMessageResource.InvalidUsername, phone.Do("type EntryUsername 12345", "tap " + FieldsResource.Submit));
                // A five-digit username and an unknown one both give InvalidUsername here.
                Assert.Contains(ErrorMessageResource.InvalidUsername, phone.Do("type EntryUsername 999999", "tap " + FieldsResource.Submit));
                var question = phone.Do("type EntryUsername 234567", "tap " + FieldsResource.Submit);
                // Formatting with an empty argument keeps only the fixed part of the message, so
                // the check holds whatever question is filled in.
                Assert.Contains(string.Format(ErrorMessageResource.SecurityQuestion, ""), question);
                var wrongNumber = string.Format(ErrorMessageResource.InvalidMobilePhoneNumber, "");
                // A number that is too short and a well-formed number that is not the user's are
                // both refused; only the user's own number passes.
                Assert.Contains(wrongNumber, phone.Do("type EntryMobile 0912", "tap " + FieldsResource.Submit));
                Assert.Contains(wrongNumber, phone.Do("type EntryMobile 09120000000", "tap " + FieldsResource.Submit));

                Assert.Contains(ErrorMessageResource.PasswordRecoverySuccess, phone.Do("type EntryMobile 09122345678", "tap " + FieldsResource.Submit));
                phone.Do("tap " + ErrorMessageResource.ReturnToLoginPage);
                Assert.IsType<LoginPage>(phone.Page);
                // The password set by recovery, read back through phone.NewPassword, must work for
                // login and lead on to the second factor.
                phone.Do("type EntryUsername 234567", "type EntryPassword " + phone.NewPassword, "tap " + FieldsResource.Login);
                Assert.IsType<SecondFactorPage>(phone.Page);
            }
        }

        [Fact]
        public void Tiles_open_the_pages_their_handlers_name()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("234567", "Pass2345");
                phone.Do("menu");
                // The website tile opens a web view instead of a page.
                Assert.Contains("web: https://example.org/issar", phone.Do("tap Image_IssarWebSite.png"));

                // Facility opens a child menu of further tiles, and its consultation tile opens
                // the region page.
                var children = phone.Do("back", "tap Image_Facility.png");
                Assert.IsType<ChildMenuDesktopPage>(phone.Page);
                Assert.Contains(Field("MedicalCommission"), children);
                phone.Do("tap Image_ConsultationCenter.png");
                Assert.IsType<FacilityRegionPage>(phone.Page);

                // Two backs return to the desktop. The complaint tile first shows the terms, and
                // only accepting them leads to the category page.
                phone.Do("back", "back", "tap Image_InsertComplaint.png");
                Assert.IsType<TermsOfServicePage>(phone.Page);
                phone.Do("tap " + FieldsResource.Accept);
                Assert.IsType<SelectComplaintCategoryPage>(phone.Page);
            }
        }

        [Fact]
        public void A_new_language_closes_the_app_and_the_next_start_is_english_left_to_right()
        {
            using (var phone = new PhoneSession())
            {
                var languages = phone.Do("menu", "tap " + FieldsResource.ChangeLanguage);
                // The language list leaves out the language already in use.
                Assert.DoesNotContain(FieldsResource.Persian, languages);
                // Picking English and confirming closes the app instead of switching in place.
                phone.Do("tap English", "answer " + ErrorMessageResource.OK);
                Assert.True(Platform.Closed);

                phone.Start();
                var desktop = phone.Do("show");
                // After the restart the desktop header has no [RTL] marker.
                Assert.StartsWith("=== DesktopDetailPage ===", desktop);
                Assert.Contains("News", desktop);
            }
        }

        [Fact]
        public void About_shows_the_apps_name_version_company_copyright_and_description()
        {
            using (var phone = new PhoneSession())
            {
                var about = phone.Do("menu", "tap " + FieldsResource.AboutApp);
                // Every expected value on the about page is read from the App assembly's
                // attributes or from Global.AppVersion, so the test follows whatever those hold.
                var app = typeof(App).Assembly;

                Assert.Contains(app.GetCustomAttribute<AssemblyProductAttribute>().Product, about);
                Assert.Contains(Global.AppVersion.AppVersion, about);
                Assert.Contains(app.GetCustomAttribute<AssemblyCompanyAttribute>().Company, about);
                Assert.Contains(app.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright, about);
                Assert.Contains(app.GetCustomAttribute<AssemblyDescriptionAttribute>().Description, about);
            }
        }

        [Fact]
        public void Sign_out_brings_back_the_public_side_menu_and_desktop()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("123456", "Pass1234");
                var sideMenu = phone.Do("tap " + FieldsResource.Logout);

                Assert.Contains(FieldsResource.LoginTitle, sideMenu);
                // Sign-out drops the person's name and photo from the side menu.
                Assert.DoesNotContain("علی رضایی", sideMenu);
                Assert.DoesNotContain("StreamImageSource", sideMenu);
                var desktop = phone.Do("menu");
                Assert.Contains("carousel 1/1", desktop);
                Assert.DoesNotContain(Field("EmployeeSalary"), desktop);

                // Signing in as a user without the salary tile must not bring back the previous
                // user's tile.
                phone.SignIn("234567", "Pass2345");
                Assert.DoesNotContain(Field("EmployeeSalary"), phone.Do("menu"));
            }
        }

        [Fact]
        public void A_push_notification_shows_its_title_and_messages_as_a_popup()
        {
            using (var phone = new PhoneSession())
            {
                // The dialog takes its title from title, and the alert text holds both messages,
                // Service and tonight.
                var screen = phone.Do("push title=Notice msg1=Service msg2= tonight");

                Assert.Contains("dialog: Notice", screen);
                Assert.Equal("Service tonight", phone.Alert);
            }
        }

        [Theory]
        [InlineData("side menu")]
        [InlineData("desktop")]
        [InlineData("login")]
        [InlineData("second factor")]
        [InlineData("forced password")]
        public void Back_closes_the_side_menu_there_and_the_app_on_its_first_pages(string page)
        {
            using (var phone = new PhoneSession())
            {
                if (page == "side menu") phone.Do("menu");
                if (page == "login") phone.Do("menu", "tap " + FieldsResource.LoginTitle);
                if (page == "second factor") phone.SignIn("123456", "Pass1234", sendCode: false);
                if (page == "forced password") phone.SignIn("345678", "Pass3456");
                phone.Do("back");

                // Back only closes the side menu. On the desktop, the login page, the
                // second-factor page and the forced password page it closes the app.
                Assert.Equal(page != "side menu", Platform.Closed);
                // With the side menu closed the desktop must be showing underneath.
                if (!Platform.Closed) Assert.IsType<DesktopDetailPage>(phone.Page);
            }
        }
    }
}
