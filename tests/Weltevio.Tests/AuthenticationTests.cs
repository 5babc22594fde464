using System.Collections.Generic;
using System.Globalization;
using Weltevio.Xamarin.Base.Common.Resource;
using Weltevio.Xamarin.Shell.Authentication;
using Xamarin.Forms;
using Xunit;

namespace Weltevio.Tests
{
    /// <summary>
    /// The checks the sign-in and password pages make before calling the server (W2, W5).
    /// </summary>
    public class AuthenticationTests
    {
        [Theory]
        [InlineData(null, "secret1", "UsernameIsNullOrEmpty")]
        [InlineData("123456", "", "PasswordIsNullOrEmpty")]
        [InlineData("12345", "secret1", "InvalidUsername")]
        public void Login_rejects_bad_input_with_a_message_key_the_page_can_show(string username, string password, string expected)
        {
            var vm = new LoginPageViewModel(null) { Username = username, Password = password };
            string key = null;
            MessagingCenter.Subscribe<LoginPageViewModel, string>(this, "LoginError", (sender, k) => key = k);
            try
            {
                vm.LoginCommand.Execute(null);
            }
            finally
            {
                MessagingCenter.Unsubscribe<LoginPageViewModel, string>(this, "LoginError");
            }

            Assert.Equal(expected, key);
            Assert.NotNull(ErrorMessageResource.ResourceManager.GetString(key, new CultureInfo("fa-IR")));
            Assert.False(vm.IsBusy);
        }

        [Fact]
        public void Change_password_reports_the_first_failing_check_in_order()
        {
            var vm = new ChangePasswordViewModel(null, false);
            var errors = new List<string>();
            MessagingCenter.Subscribe<ChangePasswordViewModel, string>(this, "ChangePasswordError", (sender, text) => errors.Add(text));
            try
            {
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
