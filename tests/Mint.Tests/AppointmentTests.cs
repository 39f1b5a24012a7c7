/*
 * These tests cover the appointment list and detail pages. OpenListWithBookings sets up the data
 * on the server directly. It registers and logs in, posts a car and two appointments as the user,
 * cancels the second, and then opens the list, returning both ids. The tests then check the
 * rendered rows, cancelling from the list and from the detail page after a confirmation, and
 * editing through the booking page. With a FakeApi they also check how statuses are named and
 * filtered and how each row finds its car. The calendar and booking steps come from BookingSteps
 * over the unchanged data.json.
 */
using System.Linq;
using Mint.Model;
using Mint.View;
using Mint.ViewModel;
using Xunit;

namespace Mint.Tests
{
    public class AppointmentTests : BookingSteps
    {
        public AppointmentTests() : base("data.json")
        {
        }

        /// <summary>Signs up with a car and two bookings, the second cancelled, and opens the list.</summary>
        int[] OpenListWithBookings()
        {
            StartPhone();
            Register("ann@example.com");
            LogIn("ann@example.com");
            // The new car's id is read from the reply's data.Id so that both appointments can
            // refer to it.
            var car = (int)PostAsUser("CarInfo/addcarinfo", new { CarMake = "Toyota", CarModel = "Corolla", CarRegNumber = "ABC123" })["data"]["Id"];
            // Slot 1 is booked at 9 AM and slot 2 at 11 AM on the next open day; each holds
            // package 1 at 89 and extra 3 at 10, for a total of 99.
            var ids = new[] { 1, 2 }.Select(slot => (int)PostAsUser("Appointment", new
            {
                CarInfoId = car, ServiceLocationTimeSlotId = slot, AppointmentDate = NextOpenDay().AddHours(slot == 1 ? 9 : 11),
                FirstName = "Ann", LastName = "Lee", EmailAddress = "ann@example.com", PhoneNumber = "5125550100", Address1 = "1 Main St", City = "Round Rock", State = "TX",
                PostalCode = "78664", TotalAmount = 99,
                AppointmentProducts = new[] { new { ProductId = 1, Name = "EXPRESS DETAIL", ProductType = 1, Amount = 89 }, new { ProductId = 3, Name = "Perfume", ProductType = 2, Amount = 10 } }
            })["data"]["Id"]).ToArray();
            // Cancelling the second booking on the server leaves only the first one to be listed.
            PostAsUser("Appointment/cancelappointment", new { Id = ids[1] });
            // The list opens after the server changes, so it loads the current data.
            Phone.Press("Appointments");
            return ids;
        }

        ViewAppointmentViewModel Appointments => ViewModel<ViewAppointmentViewModel>();

        [Fact]
        public void TheListShowsBookedAppointmentsAndARowOpensItsDetail()
        {
            var ids = OpenListWithBookings();
            // A row reads date, status, address joined by commas without spaces, car fields
            // separated by two spaces, and the total.
            Assert.Contains("tap: " + NextOpenDay().AddHours(9).ToString("ddd, dd MMM yyyy hh:mm tt") + " Booked 1 Main St,Round Rock,TX Toyota  Corolla  ABC123 $99", Screen);
            // The cancelled booking is left out, so only the first id is listed.
            Assert.Equal(new[] { ids[0] }, Appointments.AppointmentList.Select(a => a.Id));

            // Tapping the status text opens the detail page for that row.
            Phone.Press("Booked");
            Assert.IsType<AppointmentDetailPage>(Phone.CurrentPage);
            Assert.Contains("EXPRESS DETAIL  $89", Screen);
            // PackageList holds only the extras; the main package appears in the line checked
            // above.
            Assert.Equal(new[] { "Perfume" }, Appointments.PackageList.Select(p => p.Name));

            Phone.Input("back");
            Phone.Input("back");
            Phone.Press("Profile");
            Phone.Press("My appointments");
            // Reaching the list through Profile gives the same rows as the dashboard button.
            Assert.Equal(new[] { ids[0] }, Appointments.AppointmentList.Select(a => a.Id));

            // The extras of an appointment seen are not ticked in a new booking.
            Phone.Input("back");
            Phone.Input("back");
            Phone.Press("Book Now");
            Phone.Press("Next");
            EnterAddress();
            PickDay(NextOpenDay());
            Phone.Press("03:00 PM");
            Phone.Press("Next");
            Assert.Contains("Perfume", Screen);
            // "[x]" marks a ticked extra, so none may be ticked.
            Assert.DoesNotContain("[x]", Screen);
        }

        [Fact]
        public void CancelAsksFirstAndTakesTheAppointmentOffTheList()
        {
            OpenListWithBookings();
            Phone.Press("Cancel appointment");
            Phone.Press("No");
            // Answering "No" keeps the appointment.
            Assert.Single(Appointments.AppointmentList);
            Phone.Press("Cancel appointment");
            Phone.Press("Yes");
            Assert.Equal("success: Your appointment is cancelled", Phone.Alerts.Last());
            // The list drops the cancelled row in place, without reopening the page.
            Assert.Empty(Appointments.AppointmentList);
            Phone.Input("back");
            Phone.Press("Appointments");
            // Reopening the list confirms that the server no longer returns the appointment.
            Assert.Empty(Appointments.AppointmentList);
        }

        [Fact]
        public void CancelFromTheDetailPage()
        {
            OpenListWithBookings();
            Phone.Press("Booked");
            Phone.Press("Cancel appointment");
            Phone.Press("Yes");
            Assert.Equal("success: Your appointment is cancelled", Phone.Alerts.Last());
            Assert.Empty(Appointments.AppointmentList);
            // After cancelling from the detail page, the cancel control's text no longer appears
            // in that form.
            Assert.DoesNotContain("(Cancel appointment)", Screen);
        }

        [Fact]
        public void EditOpensTheBookingFilledAndUpdatesTheAppointment()
        {
            var ids = OpenListWithBookings();
            Phone.Press("Booked");
            Phone.Press("Edit appointment");
            Assert.IsType<AppointmentBookPage>(Phone.CurrentPage);
            // Edit fills the booking page from the appointment: car, address, postal code,
            // package, extras and the date with its time.
            Assert.Equal(("ABC123", "1 Main St", "78664", "EXPRESS DETAIL"), (Booking.SelectedCar.CarRegNumber, Booking.Address, Booking.ZipCode, Booking.SelectedPackage.Name));
            Assert.Equal(new[] { "Perfume" }, Booking.SelectedPackageList.Select(p => p.Name));
            Assert.Equal(NextOpenDay().AddHours(9), Booking.SelectedDate);

            // The two presses move past the prefilled steps to the day step.
            Phone.Press("Next");
            Phone.Press("Next");
            // The open day after the booked day, so the edit really changes the date.
            var day = NextOpenDay(NextOpenDay());
            PickDay(day);
            Phone.Press("03:00 PM");
            Phone.Press("Next");
            Phone.Press("Preview");
            BookFromPreview();

            var edited = Appointments.AppointmentList.Single();
            // The same id is kept, so the edit updates the appointment rather than adding one; it
            // moves to 15:00 and keeps 99 because the extras are unchanged.
            Assert.Equal((ids[0], day.AddHours(15), 99), (edited.Id, edited.AppointmentDate, edited.TotalAmount));
            Assert.Contains(day.AddHours(15).ToString("ddd, dd MMM yyyy hh:mm tt"), Screen);
        }

        [Fact]
        public void TheListNamesTheStatusLeavesOutCancelledAndUnknownOnesAndFindsTheCar()
        {
            // The stub returns two cars and four appointments with statuses 1, 2, 3 and 9, where 2
            // and 9 are expected to be dropped.
            using var api = new FakeApi(path => (200, path switch
            {
                "AppUser/authenticate" => "{\"success\":true,\"UserId\":1,\"Email\":\"ann@example.com\",\"Token\":\"t\"}",
                "CarInfo/getcarlistbyuser" => "{\"success\":true,\"data\":[{\"Id\":7,\"CarRegNumber\":\"AAA111\"},{\"Id\":8,\"CarRegNumber\":\"BBB222\"}]}",
                "Appointment/getappoinementsbyuserid" => "{\"success\":true,\"data\":[" +
                    "{\"Id\":1,\"AppointmentStatus\":1,\"CarInfoId\":8,\"Address1\":\"1 Main St\",\"City\":\"Austin\",\"State\":\"TX\"}," +
                    "{\"Id\":2,\"AppointmentStatus\":2,\"CarInfoId\":7},{\"Id\":3,\"AppointmentStatus\":3,\"CarInfoId\":7},{\"Id\":4,\"AppointmentStatus\":9,\"CarInfoId\":7}]}",
                _ => "{\"success\":true}"
            }));
            StartPhone(api.Url);
            LogIn("ann@example.com");
            Phone.Press("Appointments");

            var list = Appointments.AppointmentList;
            // Statuses 2 and 9 are left out; 1 is named Booked and 3 Completed, and only the
            // booked row shows its buttons.
            Assert.Equal(new[] { 1, 3 }, list.Select(a => a.Id));
            Assert.Equal(new[] { "Booked", "Completed" }, list.Select(a => a.Status));
            Assert.Equal(new[] { true, false }, list.Select(a => a.IsVisibalButton));
            // Each row's car is found by CarInfoId in the car list: 8 gives BBB222 and 7 gives
            // AAA111.
            Assert.Equal(new[] { "BBB222", "AAA111" }, list.Select(a => a.CarInfo.CarRegNumber));
            // FullAddress joins Address1, City and State with bare commas.
            Assert.Equal("1 Main St,Austin,TX", list[0].FullAddress);
        }
    }
}
