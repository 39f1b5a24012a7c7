/*
 * Code-behind for a booking page that turns the hour, minute, AM/PM and date choices in a
 * CalendarPageViewModel into a 24-hour time of day and a calendar date. The view model is read
 * from the tapped control's binding context. Exceptions in construction and in date selection are
 * caught and shown as an alert on the current main page instead of propagating. The list-appearing
 * and visibility handlers share the calendarPageViewModel field and one-shot flags, so the hour
 * and minute lookups run at most once per page instance, and only after that field is set.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Mint.Model;
using Mint.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mint.View
{
    public partial class AppointmentBookPage : ContentPage
    {
        /// <summary>
        /// The first three flags are set after the first hour, minute and year lookups; the hour
        /// and minute handlers check theirs so each lookup happens only once.
        /// </summary>
        bool firstHourScroll, firstMinuteScroll, firstYearScroll, IspreviousSelectRestrict;
        /// <summary>
        /// Shared by the appearing and visibility handlers, each of which does nothing while this
        /// is null.
        /// </summary>
        CalendarPageViewModel calendarPageViewModel;
        public ICommand SelectedDateCommand { get; set; }




        public AppointmentBookPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // The page object is still returned when the XAML fails to load. DisplayAlert is
                // not awaited, so the constructor does not wait for the alert to close.
                Application.Current.MainPage.DisplayAlert("alert",ex.Message, "Ok");
            }
        }
        private async void TapGestureRecognizer_Tapped_ForCancelDate(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
            });
        }
        private void TapGestureRecognizer_Tapped_ForSelectDate(object sender, EventArgs e)
        {
            try
            {
                // The sender is cast to Button even though this is wired as a tap handler. Any
                // other sender type throws into the catch, which shows the error.
                var button = (Button)sender;
                // This is the tapped control's BindingContext, not the calendarPageViewModel
                // field.
                CalendarPageViewModel calendarViewModel = (CalendarPageViewModel)button.BindingContext;

                // A missing hour or an empty TimeString gives 0. A non-numeric string makes
                // Convert.ToInt32 throw a FormatException, which the catch shows as an alert.
                int hr = calendarViewModel.HourSelected != null && !string.IsNullOrEmpty(calendarViewModel.HourSelected.TimeString) ? Convert.ToInt32(calendarViewModel.HourSelected.TimeString) : 0;

                // In 24-hour mode the hour is used as entered and AMPMSelecte is never read. In
                // twelve-hour mode a null AMPMSelecte throws into the catch.
                if (App.IsTwelveTimeFormat)
                {
                    // In twelve-hour mode, PM adds 12 except at 12 itself. For example, 3 PM gives
                    // 15, and 12 PM stays 12. 12 AM is midnight, 0.
                    if (calendarViewModel.AMPMSelecte.TimeString == "PM" && hr < 12)
                    {
                        hr = 12 + hr;
                    }
                    else if (calendarViewModel.AMPMSelecte.TimeString == "AM" && hr == 12)
                    {
                        hr = 0;
                    }

                }


                // Minutes follow the same rule as hours, with missing or empty giving 0; for
                // example, hour 15 and minute "30" give 15:30:00.
                var time = new TimeSpan(hr, calendarViewModel.MinuteSelecte != null && !string.IsNullOrEmpty(calendarViewModel.MinuteSelecte.TimeString) ? Convert.ToInt32(calendarViewModel.MinuteSelecte.TimeString) : 0, 0);
                // A null SelectedDate gives DateTime.MinValue rather than an exception, and .Date
                // drops any time part, so the time of day is kept only in time.
                var selectedDate = Convert.ToDateTime(calendarViewModel.SelectedDate).Date;

                // Passes null for the event args; the cancel handler never reads them.
                TapGestureRecognizer_Tapped_ForCancelDate(sender, null);
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");
            }
        }



        private void TimerClick(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the click handler returns at once.
            openTimerPage();
        }
        private async Task openTimerPage()
        {
        }
        private void hourList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (calendarPageViewModel != null && !firstHourScroll)
            {
                // Looks up the hour whose SelectedTime is true.
                var timerCLass = calendarPageViewModel.HourList.Find(x => x.SelectedTime == true);
                // The flag is set whether or not a match was found, so later appearing items skip
                // the lookup either way.
                firstHourScroll = true;
            }

        }
        private void minuteList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (calendarPageViewModel != null && !firstMinuteScroll)
            {
                // Same one-shot lookup as the hour list, for the marked minute.
                var timerCLass = calendarPageViewModel.MinuteList.Find(x => x.SelectedTime == true);
                firstMinuteScroll = true;
            }

        }

        private void lstYear_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
        }

        private void lstYear_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every property change other than IsVisible is ignored.
            if (e.PropertyName == "IsVisible")
            {

                if (calendarPageViewModel != null)
                {
                    var timerCLass = calendarPageViewModel.dummyYearList.Find(x => x.SelectedTime == true);
                    // This handler does not check firstYearScroll, so the lookup repeats on each
                    // visibility change.
                    firstYearScroll = true;
                }
            }
        }

    }
}
