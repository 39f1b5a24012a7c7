/*
 * Checks the profile screens end to end against a live MintApi: editing names and phone number,
 * changing the password, and managing vehicles, with each change confirmed after a reload or a new
 * login. The last test swaps in a FakeApi that accepts any login, so it can show that bad password
 * input sets the view model's flags and never sends a change request.
 */
using System.Linq;
using Mint.View;
using Mint.ViewModel;
using Xunit;

namespace Mint.Tests
{
    public class ProfileTests : PhoneTest
    {
        ProfileViewModel Profile => ViewModel<ProfileViewModel>();

        /// <summary>
        /// Leaves the app signed in as a newly registered user, on the profile page.
        /// </summary>
        void OpenProfile()
        {
            StartPhone();
            Register("ann@example.com");
            LogIn("ann@example.com");
            Phone.Press("Profile");
        }

        [Fact]
        public void ProfileUpdatesNamesAndPhoneAfterCheckingThem()
        {
            OpenProfile();
            Assert.Contains("[1] First name: Ann_", Screen);
            Assert.Contains("ann@example.com", Screen);

            // "512555" has only six digits, and the empty first name fails at the same time, so
            // both messages must show and no profile alert may appear.
            Phone.Type("Phone number", "512555");
            Phone.Type("First name", "");
            Phone.Press("Update profile");
            Assert.Contains("Please enter a 10 digit phone number", Screen);
            Assert.Contains("Please enter your first name", Screen);
            Assert.DoesNotContain(Phone.Alerts, a => a.Contains("profile"));

            Phone.Type("First name", "Anna");
            Phone.Type("Phone number", "5125550100");
            Phone.Press("Update profile");
            Assert.Equal("Success: Your profile is updated", Phone.Alerts.Last());
            Assert.Contains("Anna Lee", Screen);

            // Profile is pressed right after the restart with no login, so the values shown come
            // from what the app kept in DataFolder and from the server, not from the earlier page.
            StartPhone();
            Phone.Press("Profile");
            Assert.Equal(("Anna", "Lee", "5125550100"), (Profile.FirstName, Profile.LastName, Profile.PhoneNumber));
        }

        [Fact]
        public void ChangePasswordNeedsTheCurrentOneAndTheNextLoginTakesTheNewOne()
        {
            OpenProfile();
            Phone.Press("Change password");
            Phone.Type("Current password", "wrong12");
            Phone.Type("New password", "newpass1");
            Phone.Type("Confirm password", "newpass1");
            Phone.Press("Update");
            Assert.Equal("Alert: The current password is not correct", Phone.Alerts.Last());
            Assert.IsType<ChangePasswordPage>(Phone.CurrentPage);

            Phone.Type("Current password", "secret1");
            Phone.Press("Update");
            Assert.Equal("Success: Your password is changed", Phone.Alerts.Last());
            Assert.IsType<ProfilePage>(Phone.CurrentPage);

            Phone.Press("Log out");
            LogIn("ann@example.com", "secret1");
            // The old password no longer works, so the app stays on the login page.
            Assert.IsType<LoginPage>(Phone.CurrentPage);
            LogIn("ann@example.com", "newpass1");
            Assert.IsType<DashBoaredPage>(Phone.CurrentPage);
        }

        [Fact]
        public void VehiclesAreListedEditedAndDeleted()
        {
            OpenProfile();
            // Vehicles are added through the API, as another phone would, so the app only sees
            // them when it loads the list.
            PostAsUser("CarInfo/addcarinfo", new { CarMake = "Toyota", CarModel = "Corolla", CarYear = "2020", CarColor = "Blue", CarRegNumber = "ABC123" });
            PostAsUser("CarInfo/addcarinfo", new { CarMake = "Ford", CarModel = "Focus", CarYear = "2018", CarColor = "White", CarRegNumber = "XYZ789" });
            Phone.Press("My vehicles");
            Assert.Contains("Toyota  Corolla  2020  Blue  ABC123", Screen);

            // Pressing "Edit" without an index edits the first vehicle, Toyota ABC123, whose color
            // field is fourth on the edit form.
            Phone.Press("Edit");
            Assert.IsType<EditVehiclePage>(Phone.CurrentPage);
            Assert.Contains("[4] Color: Blue_", Screen);
            Phone.Type("Color", "Red");
            Phone.Press("Update");
            Assert.IsType<CarManagmentPage>(Phone.CurrentPage);
            Assert.Contains("Toyota  Corolla  2020  Red  ABC123", Screen);

            // Index 1 picks the second Delete button, so Ford XYZ789 goes and ABC123 stays.
            Phone.Press("Delete", 1);
            Assert.Equal(new[] { "ABC123" }, ViewModel<CarManagmentViewModel>().CarList.Select(c => c.CarRegNumber));
            // Going back and opening the list again makes the app reload it, which shows the
            // deletion held.
            Phone.Input("back");
            Phone.Press("My vehicles");
            Assert.Equal(new[] { "ABC123" }, ViewModel<CarManagmentViewModel>().CarList.Select(c => c.CarRegNumber));
        }

        [Theory]
        [InlineData("", "", "", true, true, true)]
        [InlineData("secret1", "abc", "abc", true, false, false)]
        [InlineData("secret1", "newpass1", "newpass2", true, false, true)]
        public void ShortEmptyOrUnmatchedPasswordsRaiseTheirFlagsAndSendNothing(string current, string password, string confirm, bool passwordFlag, bool currentFlag, bool confirmFlag)
        {
            // Login gets a canned user and every other path just reports success, so only the
            // app's own checks can stop a change request.
            using var api = new FakeApi(path => (200, path == "AppUser/authenticate"
                ? "{\"success\":true,\"UserId\":1,\"FirstName\":\"Ann\",\"Email\":\"ann@example.com\",\"Token\":\"t\"}"
                : "{\"success\":true}"));
            StartPhone(api.Url);
            LogIn("ann@example.com");
            Phone.Press("Profile");
            Phone.Press("Change password");
            Phone.Type("Current password", current);
            Phone.Type("New password", password);
            Phone.Type("Confirm password", confirm);
            Phone.Press("Update");

            // Each row gives the expected password, current-password and confirm-password flags:
            // all empty raises all three, and a short new password "abc" with a matching confirm
            // raises only the password flag.
            Assert.Equal((passwordFlag, currentFlag, confirmFlag), (Profile.IsPasswordRequired, Profile.IsCurrentPasswordRequired, Profile.IsConfirmPasswordRequired));
            // No request to the change endpoint shows that validation stopped the update, and
            // IsBusy false shows it was not left waiting.
            Assert.DoesNotContain("AppUser/changepassword", api.Requests);
            Assert.False(Profile.IsBusy);
        }
    }
}
