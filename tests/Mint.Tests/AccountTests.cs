/*
 * These tests drive the app's account flows through a simulated phone: sign-up with a mailed code
 * and its resend, login routed by verification state, remembered login, password recovery, logout,
 * account deletion, field validation and how the service caller reports failures. Each test starts
 * the phone and presses or types into controls by their labels. It then checks the current page,
 * the ordered alert log, the printed screen text or a view model's flags. The FakeApi tests point
 * the phone at a stub server whose handler maps each request path to a status and body, so the
 * requests the app sends can be counted.
 */
using System.IO;
using System.Linq;
using Mint.Model;
using Mint.View;
using Mint.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace Mint.Tests
{
    public class AccountTests : PhoneTest
    {
        [Fact]
        public void RegisterVerifiesTheMailedCodeAndResendsIt()
        {
            StartPhone();
            SignUp("ann@example.com");
            // Sign-up alone does not log in; the app waits on the code page until the mailed code
            // is verified.
            Assert.IsType<MobileCodePage>(Phone.CurrentPage);

            Phone.Press("Resend code");
            // The resend reports with a lower-case "success:" prefix, and alerts are kept in
            // order, so Last() is the newest one.
            Assert.Equal("success: A new code was mailed to ann@example.com", Phone.Alerts.Last());
            Phone.Type("Code", MailedCode("ann@example.com"));
            Phone.Press("Verify");

            // Verifying returns to the login page rather than logging in, and its message uses a
            // capitalised "Success:" prefix, unlike the resend.
            Assert.IsType<LoginPage>(Phone.CurrentPage);
            Assert.Contains("Success: Your email is verified. Please log in", Phone.Alerts);
        }

        [Fact]
        public void LogInOpensTheDashboardSendsTheUnverifiedToTheCodePageAndSavedCredentialsLogInAtStart()
        {
            StartPhone();
            SignUp("ann@example.com");
            // Leaving the code page this way keeps the account unverified for the login below.
            Phone.Press("Back to login");

            LogIn("ann@example.com");
            // An unverified account is routed back to the code page, with the email field already
            // holding the address used.
            Assert.IsType<MobileCodePage>(Phone.CurrentPage);
            Assert.Contains("[1] Email: ann@example.com_", Screen);

            Phone.Type("Code", MailedCode("ann@example.com"));
            Phone.Press("Verify");
            // Clearing the log here makes the check below see only alerts raised by the second
            // login.
            Phone.Alerts.Clear();
            LogIn("ann@example.com");
            // A successful login replaces MainPage with a NavigationPage whose current page is the
            // dashboard.
            Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.IsType<DashBoaredPage>(Phone.CurrentPage);
            Assert.Equal("Ann", App.CurrentUser.FirstName);
            Assert.DoesNotContain(Phone.Alerts, alert => alert.StartsWith("alert"));
            // The login is remembered for the next start, yet the saved properties file must not
            // contain the password text.
            Assert.DoesNotContain("secret1", File.ReadAllText(Path.Combine(DataFolder, "properties.json")));

            // Starting again must land straight on the dashboard, which proves the saved login is
            // used at start.
            StartPhone();
            Assert.IsType<DashBoaredPage>(Phone.CurrentPage);
        }

        [Fact]
        public void ForgotPasswordMailsARecoveryCodeThatSetsTheNewPassword()
        {
            StartPhone();
            // Register, unlike SignUp, gives an account that can log in without the code step, as
            // the later tests show.
            Register("ann@example.com");
            Phone.Press("Forgot password?");
            Phone.Press("Copy device token");
            // The test phone prints clipboard writes with a "[clipboard]" prefix, so the copied
            // token can be read back.
            Assert.Contains($"[clipboard] {App.DeviceToken}", Printed);

            Phone.Type("Email", "ann@example.com");
            Phone.Press("Send recovery code");
            Assert.IsType<RecoveryCodePage>(Phone.CurrentPage);
            Phone.Type("Recovery code", MailedCode("ann@example.com"));
            Phone.Type("New password", "newpass1");
            Phone.Press("Reset password");
            // Resetting returns to login, and only the new password is used from here on.
            Assert.IsType<LoginPage>(Phone.CurrentPage);

            LogIn("ann@example.com", "newpass1");
            Assert.IsType<DashBoaredPage>(Phone.CurrentPage);
        }

        [Fact]
        public void LogOutForgetsThePasswordAndDeleteAccountAsksFirst()
        {
            StartPhone();
            Register("ann@example.com");
            LogIn("ann@example.com");
            Phone.Press("Profile");
            // Logging out forgets the saved password, so the restart below stays on the login page
            // instead of logging in.
            Phone.Press("Log out");
            Assert.IsType<LoginPage>(Phone.CurrentPage);
            StartPhone();
            Assert.IsType<LoginPage>(Phone.CurrentPage);

            LogIn("ann@example.com");
            Phone.Press("Profile");
            // The first press opens DeleteAccountPage; the presses below ask for confirmation, and
            // Answer decides how the dialog closes.
            Phone.Press("Delete account");
            Phone.Answer = alert => false;
            // Refusing the confirmation keeps the user on the delete page with the account intact.
            Phone.Press("Delete account");
            Assert.IsType<DeleteAccountPage>(Phone.CurrentPage);
            Phone.Answer = alert => true;
            Phone.Press("Delete account");
            Assert.IsType<LoginPage>(Phone.CurrentPage);

            LogIn("ann@example.com");
            Assert.IsType<LoginPage>(Phone.CurrentPage);
            // The deleted account is refused by the server, shown with a lower-case "alert:"
            // prefix.
            Assert.Equal("alert: The email or password is not correct", Phone.Alerts.Last());
        }

        [Fact]
        public void LoginAndRegisterRaiseTheFlagsOfBadFieldsAndSendNothing()
        {
            // The stub answers every path with success, so any request the app sent would show up
            // in api.Requests.
            using var api = new FakeApi(path => (200, "{\"success\":true}"));
            StartPhone(api.Url);
            var login = ViewModel<LoginPageViewModel>();
            Phone.Press("Login");
            Assert.True(login.IsEmailRequired);
            Assert.True(login.IsPasswordRequired);

            // The registration fields belong to the same LoginPageViewModel, so its required flags
            // cover both forms.
            Phone.Press("Register");
            // The email has no "@" and the password has five characters; the test expects both to
            // be flagged.
            Phone.Type("Email", "ann.example.com");
            Phone.Type("Password", "12345");
            Phone.Type("Last name", "Lee");
            // Clearing the flags left by the empty login makes the asserts below depend on this
            // Register press alone.
            login.IsEmailRequired = login.IsPasswordRequired = false;
            Phone.Press("Register");
            Assert.True(login.IsFirstNameRequired);
            Assert.False(login.IsLastNameRequired);
            Assert.True(login.IsEmailRequired);
            Assert.True(login.IsPasswordRequired);
            Assert.Contains("Please enter your first name", Screen);
            // A form that fails validation sends no request and never raises IsBusy.
            Assert.Empty(api.Requests);
            Assert.False(login.IsBusy);
        }

        /// <summary>
        /// Each case pairs a reply with the alert expected. A 400 shows the server's message with a
        /// lower-case prefix. A 500 with an empty body shows the status text. A 401 shows nothing.
        /// A 200 with an HTML body shows the JSON parser's error.
        /// </summary>
        [Theory]
        [InlineData(400, "{\"success\":false,\"message\":\"Refused by the server\"}", "alert: Refused by the server", false)]
        [InlineData(500, "", "Alert: Internal Server Error", false)]
        [InlineData(401, "", null, true)]
        [InlineData(200, "<html>", "Alert: Unexpected character encountered while parsing value: <. Path '', line 0, position 0.", false)]
        public void ServiceCallerHandsA400A500AndAnUnreadableBodyToTheCallerAndDropsA401(int status, string body, string alert, bool stillBusy)
        {
            using var api = new FakeApi(path => (status, body));
            StartPhone(api.Url);
            LogIn("ann@example.com");

            // Whatever the status, exactly one request is made: the authenticate call, with
            // nothing after it.
            Assert.Equal(new[] { "AppUser/authenticate" }, api.Requests);
            Assert.Equal(alert, Phone.Alerts.LastOrDefault());
            // The callback's finally clears the busy flag; with no callback it stays up.
            Assert.Equal(stillBusy, ViewModel<LoginPageViewModel>().IsBusy);
        }

        [Fact]
        public void ServiceCallerShowsARefusedConnectionAndAnUnreadableDayListAndEndsTheCall()
        {
            // Disposing the FakeApi closes its listener, so its URL refuses connections
            // afterwards.
            string closed;
            using (var gone = new FakeApi(path => (200, "")))
                closed = gone.Url;
            StartPhone(closed);
            LogIn("ann@example.com");
            // A refused connection is reported with a capitalised "Alert:" prefix, and the call
            // still ends with IsBusy cleared.
            Assert.StartsWith("Alert: Connection refused", Phone.Alerts.Last());
            Assert.False(ViewModel<LoginPageViewModel>().IsBusy);

            // Only the day configuration path returns an unreadable body; every other call
            // succeeds, so the login itself completes.
            using var api = new FakeApi(path => (200, path == "Appointment/getserviceavailabilityconfigs" ? "<html>" : "{\"success\":true,\"userId\":1,\"token\":\"t\"}"));
            StartPhone(api.Url);
            LogIn("ann@example.com");
            // A failed day list does not stop the move to the dashboard, but its parse error is
            // still alerted.
            Assert.IsType<DashBoaredPage>(Phone.CurrentPage);
            Assert.Contains("Alert: Unexpected character encountered while parsing value: <. Path '', line 0, position 0.", Phone.Alerts);
        }
    }
}
