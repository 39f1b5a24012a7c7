/*
 * BookingSteps walks the booking page as a user would: sign-up, package, vehicle, address,
 * calendar and preview conditions. It also offers helpers for the next open weekday, a changed
 * copy of data.json and bookings made directly on the server. BookingTests use it to check the
 * dashboard, the full path to a stored appointment, duplicate vehicles, address checks and current
 * location, choice of centre and holiday marking, the calendar grid and its limits, slot rows and
 * the total. BookingWithoutExtrasTests runs on a copy of the data with every extra removed. The
 * calendar checks read CalendarPageViewModel._staticCalendarList, which PickDay also uses to build
 * the label it presses.
 */
using System;
using System.IO;
using System.Linq;
using Mint.Model;
using Mint.View;
using Mint.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Mint.Tests
{
    /// <summary>The booking page's steps, as a user takes them.</summary>
    public abstract class BookingSteps : PhoneTest
    {
        protected BookingSteps(string dataFile) : base(dataFile)
        {
        }

        /// <summary>The first weekday after the given day, today unless given, that the server does not close.</summary>
        protected static DateTime NextOpenDay(DateTime? after = null)
        {
            // Counting starts the day after, and weekends and the two fixed closed dates are
            // skipped; from a Friday, Saturday and Sunday are passed over and Monday is returned.
            // The holiday test below checks that the first fixed date is a holiday.
            var day = (after ?? DateTime.Today).AddDays(1);
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday || day == new DateTime(2026, 12, 24) || day == new DateTime(2026, 12, 31))
                day = day.AddDays(1);
            return day;
        }

        /// <summary>A copy of data.json with the change made, in a temporary file of that name.</summary>
        protected static string ChangedData(string name, Action<JObject> change)
        {
            // The source file is read from the test output folder, so the original stays unchanged
            // for other classes.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            change(data);
            // Each caller passes its own file name, so copies for different classes do not
            // overwrite one another.
            var path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, data.ToString());
            return path;
        }

        protected AppointmentViewModel Booking => ViewModel<AppointmentViewModel>();

        /// <summary>Signs up, logs in and walks the booking page to the day step for the postal code.</summary>
        protected void OpenDateStep(string zipCode = "78664", string package = "Book Now", int nth = 0, string apiUrl = null)
        {
            StartPhone(apiUrl);
            Register("ann@example.com");
            LogIn("ann@example.com");
            // nth chooses among several buttons with the same label; 0 is the first package's Book
            // Now.
            Phone.Press(package, nth);
            Assert.IsType<AppointmentBookPage>(Phone.CurrentPage);
            Phone.Press("Next");
            // A fresh account has no car yet, so the vehicle form is filled and added before the
            // address step.
            Phone.Type("Make", "Toyota");
            Phone.Type("Model", "Corolla");
            Phone.Type("Registration number", "ABC123");
            Phone.Press("Add vehicle");
            EnterAddress(zipCode);
        }

        /// <summary>Fills the address step for the postal code and goes on to the day step.</summary>
        protected void EnterAddress(string zipCode = "78664")
        {
            Phone.Type("Phone number", "5125550100");
            Phone.Type("Address", "1 Main St");
            Phone.Type("City", "Round Rock");
            Phone.Type("State", "TX");
            Phone.Type("Zip code", zipCode);
            Phone.Press("Next");
        }

        /// <summary>Taps a day of the calendar, moving to its month first.</summary>
        protected void PickDay(DateTime day)
        {
            var shown = Booking.CalendarViewModel.CurrentDate;
            // The month count is the year difference times twelve plus the month difference. For
            // example, shown January with target December of the year before gives -1, which is
            // one "<" press. The loop steps toward zero by Math.Sign.
            for (var months = (day.Year - shown.Year) * 12 + day.Month - shown.Month; months != 0; months -= Math.Sign(months))
                Phone.Press(months > 0 ? ">" : "<");
            // Single fails if the day is not among the cells the calendar has built.
            var cell = CalendarPageViewModel._staticCalendarList.Single(d => d.Date == day.Date);
            // The label is the day number, plus " *" for the cell flagged as current and " x" for
            // a holiday; for example, a holiday on the 26th that is not current is "26 x".
            Phone.Press($"{day.Day}{(cell.CurrentDate ? " *" : "")}{(cell.HolidayDate ? " x" : "")}");
        }

        /// <summary>Books from the preview, ticking the three conditions.</summary>
        protected void BookFromPreview()
        {
            Phone.Press("Book");
            Phone.Press("I will remove");
            Phone.Press("I will make sure");
            Phone.Press("The vehicle I have scheduled");
            // All three conditions are ticked first; the total test shows that with one missing
            // the page does not book.
            Phone.Press("Accept and book");
        }

        /// <summary>Books a slot on the server as another booking would.</summary>
        protected void BookOnServer(int slotId, DateTime day) =>
            PostAsUser("Appointment", new { ServiceLocationTimeSlotId = slotId, AppointmentDate = day, AppointmentProducts = new object[0] });
    }

    public class BookingTests : BookingSteps
    {
        public BookingTests() : base("data.json")
        {
        }

        [Fact]
        public void DashboardListsThePackagesAndLinkCardsOpensTheLinksAndLoadsCentresAndDays()
        {
            StartPhone();
            Register("ann@example.com");
            LogIn("ann@example.com");

            var screen = Screen;
            Assert.Contains("EXPRESS DETAIL", screen);
            Assert.Contains("Shampooed seats and carpets", screen);
            // Extras such as Perfume are not shown among the dashboard packages.
            Assert.DoesNotContain("Perfume", screen);
            // The dashboard list mixes the two bookable packages with link cards, in this order.
            Assert.Equal(new[] { "EXPRESS DETAIL", "FULL DETAIL", "APPLY NOW", "MEMBERSHIP", "GIFT CARDS" }, ViewModel<DashBoaredViewModel>().PackageList.Select(p => p.Name));
            Phone.Press("Join Now");
            // The test phone prints browser launches with a "[browser] opens" prefix.
            Assert.Contains("[browser] opens https://www.carcare.example/memberships", Printed);
            Phone.Press("Gift");
            Assert.Contains("[browser] opens https://squareup.com/gift/GIFT_MERCHANT_ID/order", Printed);
            // After login the app holds the loaded centres, the day configurations with two closed
            // days, and all six products.
            Assert.Equal(4, App.ServiceLocation.Count);
            Assert.Equal(2, App.AppointmentSlotConfigurations.Count(c => !c.IsAvailable));
            Assert.Equal(6, App.PackageList.Count);
        }

        [Fact]
        public void BookingGoesFromThePackageToTheStoredAppointment()
        {
            OpenDateStep();
            var day = NextOpenDay();
            PickDay(day);
            Phone.Press("11:00 AM");
            Phone.Press("Next");
            Phone.Press("Perfume");
            Phone.Press("Preview");
            // The preview shows the day as "dd,MMM,yyyy" followed by the slot label.
            Assert.Contains(day.ToString("dd,MMM,yyyy") + " 11:00 AM", Screen);
            Assert.Contains("Toyota  Corolla  ABC123", Screen);
            BookFromPreview();

            // Booking ends on the appointments list.
            Assert.IsType<ViewAppointmentPage>(Phone.CurrentPage);
            var booked = ViewModel<ViewAppointmentViewModel>().AppointmentList.Single();
            Assert.Equal(day.AddHours(11), booked.AppointmentDate);
            // The package at 89 plus Perfume at 10 gives 99, and the products are stored package
            // first.
            Assert.Equal(99, booked.TotalAmount);
            Assert.Equal("ABC123", booked.CarInfo.CarRegNumber);
            Assert.Equal(new[] { 1, 3 }, booked.AppointmentProducts.Select(p => p.ProductId));
        }

        [Fact]
        public void AVehicleRegisteredAlreadyIsRefusedAndANewOneJoinsTheList()
        {
            OpenDateStep();
            Phone.Input("back");
            // Opening the booking again shows the car added in the first pass as already on file.
            Phone.Press("Book Now");
            Assert.Contains("Toyota  Corolla  ABC123", Screen);
            Phone.Press("Add a new vehicle");
            Phone.Type("Registration number", "abc123");
            Phone.Press("Add vehicle");
            // The refusal of "abc123" against "ABC123" shows that the duplicate check ignores
            // case, and the add panel stays open for a new try.
            Assert.Equal("alert: car already registered with abc123 number.", Phone.Alerts.Last());
            Assert.True(Booking.IsAddVehicalePanel);

            Phone.Type("Make", "Ford");
            Phone.Type("Registration number", "FD2020");
            Phone.Press("Add vehicle");
            Phone.Press("Back");
            Phone.Press("Back");
            // The chosen vehicle line joins make, an empty model and registration with two spaces
            // each; both cars are listed for ticking.
            Assert.Contains("Your vehicle\nFord  FD2020\n[2] tap: [ ] Toyota Corolla ABC123\n[3] tap: [ ] Ford FD2020", Screen);
        }

        [Fact]
        public void TheAddressStepChecksItsFieldsAndTheCoverageAndUsesTheCurrentLocation()
        {
            OpenDateStep("80202");
            Assert.True(Booking.IsPersonalInfromationPanel);
            // A postal code outside coverage keeps the address panel and names the nearest centre
            // and its distance.
            Assert.StartsWith("Alert: Service is not available in above address. Nearest Service Location Dallas, is 662.", Phone.Alerts.Last());

            // An empty city blocks Next and shows its own message.
            Phone.Type("City", "");
            Phone.Press("Next");
            Assert.Contains("Please enter your city", Screen);
            Assert.True(Booking.IsPersonalInfromationPanel);

            // The phone reads its position from MINT_GPS; it is cleared in finally so later tests
            // do not inherit it.
            Environment.SetEnvironmentVariable("MINT_GPS", "30.5146,-97.6683");
            try
            {
                Phone.Press("<off>");
            }
            finally
            {
                Environment.SetEnvironmentVariable("MINT_GPS", null);
            }
            // The current location fills city, state and postal code from the position.
            Assert.Equal(("Round Rock", "TX", "78664"), (Booking.City, Booking.State, Booking.ZipCode));
            // The server turns the debug panel on for Android, where it shows the placemark.
            Assert.Contains(" Locality: Round Rock", Screen);
            Phone.Press("Next");
            Assert.True(Booking.IsServicesDatePicker);

            Phone.Press("Back");
            // A different postal code inside coverage also reaches the day step.
            Phone.Type("Zip code", "78701");
            Phone.Press("Next");
            Assert.True(Booking.IsServicesDatePicker);
        }

        [Fact]
        public void TheNearestCoveringCentreIsTakenAndDaysClosedSinceTheCalendarWasBuiltAreHolidays()
        {
            OpenDateStep();
            var closed = NextOpenDay();
            // On the default data the next open day is not a holiday.
            Assert.False(CalendarPageViewModel._staticCalendarList.Single(d => d.Date == closed).HolidayDate);

            // Another server: a Round Rock centre covering 5 miles, nearer Pflugerville than Austin is, and the day closed.
            var other = StartApi(ChangedData("mint-round-rock.json", data =>
            {
                // The centre at index 1 is moved and given a 5 mile coverage so that it covers
                // 78660; the day is also closed in the availability list.
                var centre = data["Centres"][1];
                (centre["City"], centre["PostalCode"], centre["Latitude"], centre["Longitude"], centre["DistanceCoverage"]) = ("Round Rock", "78664", "30.5146", "-97.6683", 5);
                ((JArray)data["Availability"]).Add(new JObject { ["ConfigDate"] = closed.ToString("yyyy-MM-dd"), ["IsAvailable"] = false });
            }));
            try
            {
                // A new phone on the changed server with a postal code only the moved centre
                // covers.
                OpenDateStep("78660", apiUrl: UrlOf(other));
                Assert.DoesNotContain(Phone.Alerts, alert => alert.Contains("not supported"));
                Assert.NotEmpty(Booking.TimeslotList);
                // The static calendar was built in the first run, yet the day closed only on the
                // second server is marked a holiday, so closures reach existing cells.
                Assert.True(CalendarPageViewModel._staticCalendarList.Single(d => d.Date == closed).HolidayDate);
            }
            finally
            {
                // Stopped in finally, so a failed assert does not leave the second server running.
                other.StopAsync().Wait();
            }
        }

        [Fact]
        public void TheCalendarGridHasAColumnPerWeekdayWithABlankBeforeDayOne()
        {
            OpenDateStep();
            var calendar = Booking.CalendarViewModel;
            // The check runs for the shown month and the next one.
            for (var month = 0; month < 2; month++)
            {
                var first = new DateTime(calendar.CurrentDate.Year, calendar.CurrentDate.Month, 1);
                Assert.Equal(new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" }, calendar.CalendarList.Select(c => c.Key.DayName));
                for (var column = 0; column < 7; column++)
                {
                    var days = calendar.CalendarList[column];
                    var blank = column < (int)first.DayOfWeek;
                    // Columns before the weekday of the 1st start with a blank cell whose DayName
                    // is null; a month starting on Wednesday has blanks under Sun, Mon and Tue.
                    Assert.Equal(blank, days[0].DayName == null);
                    Assert.All(days.Skip(blank ? 1 : 0), d => Assert.Equal(column, (int)d.Date.DayOfWeek));
                }
                // The non-blank cells add up to the days in the month, so no day is missing or
                // doubled.
                Assert.Equal(DateTime.DaysInMonth(first.Year, first.Month), calendar.CalendarList.Sum(c => c.Count(d => d.DayName != null)));
                Phone.Press(">");
            }
            // Pressing the month title opens the year choice; after choosing next year, exactly
            // one cell may be flagged current.
            Phone.Press(calendar.CurrentMonthYear);
            Phone.Press((DateTime.Today.Year + 1).ToString());
            Assert.Single(CalendarPageViewModel._staticCalendarList, d => d.CurrentDate);
        }

        [Fact]
        public void WeekendsAndClosedDaysAreHolidaysWithNoSlotsAndEarlierDaysAndMonthsOutOfRangeAreRefused()
        {
            OpenDateStep();
            var calendar = Booking.CalendarViewModel;
            var days = CalendarPageViewModel._staticCalendarList;
            // A closed day from the data and a weekend day are holidays; an ordinary weekday just
            // before them is not.
            Assert.True(days.Single(d => d.Date == new DateTime(2026, 12, 24)).HolidayDate);
            Assert.True(days.Single(d => d.Date == new DateTime(2026, 12, 26)).HolidayDate);
            Assert.False(days.Single(d => d.Date == new DateTime(2026, 12, 23)).HolidayDate);

            var saturday = DateTime.Today.AddDays(1);
            while (saturday.DayOfWeek != DayOfWeek.Saturday)
                saturday = saturday.AddDays(1);
            PickDay(saturday);
            Assert.Equal(saturday, Booking.SelectedDate);
            // A weekend day can be selected but is flagged as a holiday and offers no slots.
            Assert.True(Booking.IsHolidayDate);
            Assert.Empty(Booking.TimeslotList);

            var yesterday = DateTime.Today.AddDays(-1);
            // The command runs on the UI thread against yesterday's cell directly; past days are
            // refused, so the selection does not change.
            Phone.Ui.Invoke(() => calendar.CurrentDateCommand.Execute(days.Single(d => d.Date == yesterday)));
            Assert.Equal(saturday, Booking.SelectedDate);

            // The calendar is placed at each range limit; pressing past it leaves CurrentDate
            // where it was.
            Phone.Ui.Invoke(() => calendar.CurrentDate = new DateTime(DateTime.Now.Year + 30, 12, 1));
            Phone.Press(">");
            Assert.Equal(new DateTime(DateTime.Now.Year + 30, 12, 1), calendar.CurrentDate);
            Phone.Ui.Invoke(() => calendar.CurrentDate = new DateTime(DateTime.Now.Year - 100, 1, 1));
            Phone.Press("<");
            Assert.Equal(new DateTime(DateTime.Now.Year - 100, 1, 1), calendar.CurrentDate);
        }

        [Fact]
        public void SlotsShowOneRowPerTimeTheFirstFreeCopyAndNoTakenOrPastOnes()
        {
            OpenDateStep();
            var day = NextOpenDay();
            PickDay(day);
            // Slots are listed one row per time, not one per slot id.
            Assert.Equal(new[] { "09:00 AM", "11:00 AM", "01:00 PM", "03:00 PM" }, Booking.TimeslotList.Select(s => s.TimeSlotDispalyName));
            // Three slots are taken on the server for the same day, and the day is picked again to
            // reload.
            BookOnServer(2, day);
            BookOnServer(3, day);
            BookOnServer(7, day);
            PickDay(day);

            var slots = Booking.TimeslotList.ToDictionary(s => s.TimeSlot);
            Assert.Equal(4, slots.Count);
            // With its first copy taken, the 11 AM row now carries slot 6, the first free copy of
            // that time.
            Assert.Equal(6, slots["11:00 AM"].ServiceLocationTimeSlotId);
            Assert.True(slots["11:00 AM"].IsEnabled);
            // Every copy of 1 PM is taken, so its row stays but is disabled.
            Assert.False(slots["01:00 PM"].IsEnabled);
            Phone.Press("01:00 PM");
            // Pressing a disabled slot selects nothing.
            Assert.Null(Booking.SelectedTimeSlot);
            Phone.Press("11:00 AM");
            Assert.Equal(6, Booking.SelectedTimeSlot.ServiceLocationTimeSlotId);

            PickDay(DateTime.Today);
            // For today, a slot is enabled only if its time of day is later than now.
            Assert.All(Booking.TimeslotList, s => Assert.Equal(DateTime.Parse(s.TimeSlot).TimeOfDay > DateTime.Now.TimeOfDay, s.IsEnabled));
        }

        [Fact]
        public void TheTotalIsThePackagePlusTheExtrasAndBookingWaitsForEveryCondition()
        {
            // The second Book Now opens the second package.
            OpenDateStep(package: "Book Now", nth: 1);
            PickDay(NextOpenDay());
            Phone.Press("09:00 AM");
            Phone.Press("Next");
            Phone.Press("Perfume");
            Phone.Press("Trim Restore");
            // Removing Perfume drops $224 to $214, so Perfume costs 10 and the package with Trim
            // Restore makes 214.
            Assert.Equal("$224", Booking.TotalAmount);
            Phone.Press("Perfume");
            Assert.Equal("$214", Booking.TotalAmount);
            Phone.Press("Preview");
            Assert.Contains("Total $214", Screen);

            Phone.Press("Book");
            Phone.Press("I will remove");
            Phone.Press("I will make sure");
            // With one condition unticked, Accept and book stays on the booking page.
            Phone.Press("Accept and book");
            Assert.IsType<AppointmentBookPage>(Phone.CurrentPage);
            Phone.Press("The vehicle I have scheduled");
            Phone.Press("Accept and book");
            Assert.Equal(214, ViewModel<ViewAppointmentViewModel>().AppointmentList.Single().TotalAmount);
        }
    }

    /// <summary>A data file without extra products: the day step goes straight to the preview.</summary>
    public class BookingWithoutExtrasTests : BookingSteps
    {
        /// <summary>
        /// The base gets the path of the changed copy instead of the plain file name.
        /// </summary>
        public BookingWithoutExtrasTests() : base(WithoutItems())
        {
        }

        static string WithoutItems() => ChangedData("mint-no-items.json", data =>
            ((JArray)data["Products"]).Where(p => (int)p["ProductType"] == 2).ToList().ForEach(p => p.Remove()));

        [Fact]
        public void WithNoExtrasTheDayStepGoesToThePreviewAndBooksTheDateAndTotal()
        {
            OpenDateStep();
            var day = NextOpenDay();
            PickDay(day);
            Phone.Press("03:00 PM");
            // With no extras, Next from the day step goes straight to the preview.
            Phone.Press("Next");
            Assert.Contains("Total $89", Screen);
            BookFromPreview();

            var booked = ViewModel<ViewAppointmentViewModel>().AppointmentList.Single();
            Assert.Equal(day.AddHours(15), booked.AppointmentDate);
            // The total is the package alone: 89.
            Assert.Equal(89, booked.TotalAmount);
        }
    }
}
