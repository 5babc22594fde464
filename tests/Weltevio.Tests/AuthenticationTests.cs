/*
 * Drives sign-in and the password change and checks that each failure ends at its own resource
 * text. The login and second-factor theories choose their failure through the input data, by
 * turning the phone's network off, by a server path, or by a rewritten server data file. The last
 * test runs the change-password view model directly and collects its errors from MessagingCenter
 * in the order they are raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Weltevio.Xamarin.Base.Common;
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Shell.Authentication;
using Xamarin.Forms;
using Xunit;

namespace Weltevio.Tests
{
    /// <summary>
    /// The rules that sign-in and the password change rest on: every login failure reaches its
    /// popup text, the second factor's endings, the password checks.
    /// </summary>
    public class AuthenticationTests
    {
        /// <param name="trouble">"network off", or a path that makes the server answer 404 (no response).</param>
        [Theory]
        [InlineData("", "Pass1234", "UsernameIsNullOrEmpty")]
        [InlineData("123456", "", "PasswordIsNullOrEmpty")]
        [InlineData("12345", "Pass1234", "InvalidUsername")]
        [InlineData("999999", "Pass1234", "Login2")]
        [InlineData("123456", "Wrong123", "Login3", 5)]
        [InlineData("456789", "Pass4567", "Login4")]
        [InlineData("12345a", "Pass1234", "Login2")]
        [InlineData("123456", "Pass1234", "UknownError", 1, "network off")]
        [InlineData("123456", "Pass1234", "Login", 1, "/none")]
        public void Each_login_failure_shows_its_message(string username, string password, string key, int tries = 1, string trouble = "")
        {
            // Only a trouble value starting with / is passed as the server path. The network case
            // keeps the default path and cuts the network after the login form is open.
            using (var phone = new PhoneSession(serverPath: trouble.StartsWith("/") ? trouble : ""))
            {
                phone.Do("menu", "tap " + FieldsResource.LoginTitle);
                if (trouble == "network off") phone.Do("network off");
                // Login3 only shows after five wrong passwords for the same user, so tries repeats
                // the whole form that many times.
                for (var i = 0; i < tries; i++)
                    phone.Do("answer 1", "type EntryUsername " + username, "type EntryPassword " + password, "tap " + FieldsResource.Login);

                // The expected text is looked up by key in the resources' current culture, so the
                // comparison holds in whichever language the resources use.
                Assert.Equal(ErrorMessageResource.ResourceManager.GetString(key, ErrorMessageResource.Culture), phone.Alert);
            }
        }

        [Theory]
        [InlineData(3, 120, "SecondLoginTryLimitExceeded")]
        [InlineData(1, 0, "SecondLoginTimedOut")]
        [InlineData(1, 120, "UknownError", "network off")]
        public void Three_wrong_codes_an_expired_one_or_a_failed_call_end_with_a_popup_and_a_new_login(int wrongCodes, int codeLifetime, string key, string trouble = "")
        {
            var data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Replace needs the exact text with one space after the colon; any other spacing
            // leaves the lifetime at its original value. A lifetime of 0 makes the first code
            // already expired, giving SecondLoginTimedOut.
            File.WriteAllText(data, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))
                .Replace("\"CodeLifetimeSeconds\": 120", "\"CodeLifetimeSeconds\": " + codeLifetime));
            using (var phone = new PhoneSession(data))
            {
                phone.SignIn("123456", "Pass1234", sendCode: false);
                if (trouble == "network off") phone.Do("network off");
                for (var i = 0; i < wrongCodes; i++)
                    phone.Do("answer 1", "type EntrySecondFactor 1", "tap " + FieldsResource.Submit);

                Assert.Equal(ErrorMessageResource.ResourceManager.GetString(key, ErrorMessageResource.Culture), phone.Alert);
                // Once the popup is up the busy marker must be gone. After the popup is dismissed
                // the app is back at the login page and keeps no login response.
                Assert.DoesNotContain("(working...)", phone.Do("show"));
                phone.Do("answer 1");
                Assert.IsType<LoginPage>(phone.Page);
                Assert.Null(Global.LoginResponse);
            }
        }

        [Fact]
        public void Change_password_reports_the_first_failing_check_in_order()
        {
            var vm = new ChangePasswordViewModel(null, false);
            var errors = new List<string>();
            // Unsubscribing in finally keeps this handler from outliving the test when a step
            // throws.
            MessagingCenter.Subscribe<ChangePasswordViewModel, string>(this, "ChangePasswordError", (sender, text) => errors.Add(text));
            try
            {
                // Each submit fixes exactly one more field. The errors then follow the check
                // order: empty old password, empty new password, a letters-only new password
                // failing complexity, a confirmation that differs, and a new password equal to the
                // old one.
                vm.SubmitCommand.Execute(null);
                vm.OldPassword = "old123";
                vm.SubmitCommand.Execute(null);
                vm.NewPassword = "abcdef";
                vm.SubmitCommand.Execute(null);
                vm.NewPassword = "abc123";
                vm.NewPasswordConfirm = "abc124";
                vm.SubmitCommand.Execute(null);
                vm.NewPasswordConfirm = "abc123";
                vm.OldPassword = "abc123";
                vm.SubmitCommand.Execute(null);
            }
            finally
            {
                MessagingCenter.Unsubscribe<ChangePasswordViewModel, string>(this, "ChangePasswordError");
            }

            Assert.Equal(new[]
            {
                ErrorMessageResource.EnterCurrentPassword,
                ErrorMessageResource.EnterNewPassword,
                ErrorMessageResource.PasswordComplexity,
                ErrorMessageResource.InvalidConfirmPassword,
                ErrorMessageResource.CanNotBeCurrentPassword
            }, errors);
        }
    }
}
