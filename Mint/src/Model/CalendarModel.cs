using System;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Mint.Model
{
    /// <summary>
    /// One day of the calendar grid; only CurrentDate notifies, so the mark follows taps.
    /// </summary>
    public class CalendarModel : ObservableObject
    {
        public DateTime Date { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int DateInNumber { get; set; }
        public string DateInNumberStr { get; set; }
        public string DayName { get; set; }
        public bool HolidayDate { get; set; }

        private bool _currentDate;
        public bool CurrentDate { get { return _currentDate; } set { SetProperty(ref _currentDate, value); } }
    }
}
