/*
 * Backs a month-grid calendar page with a time picker and a year list, all bound through property
 * change notifications. The constructor builds a shared cache of days, the hour, minute and AM/PM
 * lists, and the year lists, then selects the values from the given date. It then starts filling
 * the grid for that month. BindDatesAsync turns one month of cached days into seven weekday
 * columns, and the month, year and day commands all redraw or re-highlight through it. The chosen
 * date is passed on to the linked AppointmentViewModel through SelectedDate. The static cache is
 * shared by every instance, so its highlight and holiday flags are shared as well.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mint.Common;
using Mint.Model;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Mint.ViewModel
{
    public class CalendarPageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set by AddDates to the current year plus 30 and minus 100; NextMonthCommand and
        /// PreviousMonthCommand stop at these years, the last and first years in the cache.
        /// </summary>
        private int MaxYear;
        private int MinYear;
        /// <summary>
        /// True while BindDatesAsync is running, across its awaits; the month commands ignore taps
        /// while it is set, so two redraws do not write into CalendarList at once.
        /// </summary>
        private bool IsBusy;
        private AppointmentViewModel appointmentViewModel;
        private bool _isCalendarDetailsVisible = true;
        private string _currentMonthYear = string.Empty;
        /// <summary>
        /// Backing value for SelectedDate; null after CancelCommand runs, which makes both year
        /// commands do nothing until a day is picked again.
        /// </summary>
        DateTime? _selectedDate { get; set; }
        /// <summary>
        /// Holds the years from dummyYearList in descending order for the year wheel, so row 0 is
        /// the latest year.
        /// </summary>
        public ObservableRangeCollection<TimerClass> YearList { get; } = new ObservableRangeCollection<TimerClass>();
        /// <summary>
        /// Filled by BindDatesAsync with one group per weekday, Sunday to Saturday, each holding
        /// that weekday's days of the shown month in order.
        /// </summary>
        public ObservableRangeCollection<Xamarin.CommunityToolkit.ObjectModel.Grouping<CalendarHeader, CalendarModel>> CalendarList { get; } = new ObservableRangeCollection<Xamarin.CommunityToolkit.ObjectModel.Grouping<CalendarHeader, CalendarModel>>();
        /// <summary>
        /// Static, so one list of day models serves every instance; it is filled once in AddDates
        /// and reused afterwards, and a day's CurrentDate flag set by one page is seen by the next.
        /// </summary>
        public static List<CalendarModel> _staticCalendarList;
        /// <summary>
        /// Years in ascending order from MinYear to MaxYear; a year's index here is reversed to
        /// give its row in the descending YearList.
        /// </summary>
        private List<TimerClass> _dummyYearList;
        /// <summary>
        /// Wheel columns built from HourList, MinuteList and AmPmList at the end of construction;
        /// later changes to those lists do not reach these collections.
        /// </summary>
        private readonly ObservableCollection<TimerClass> WheelHour;
        private readonly ObservableCollection<TimerClass> WheelMinute;
        private readonly ObservableCollection<TimerClass> WHeelAMPM;
        public List<TimerClass> dummyYearList
        {
            // Creates an empty list on first read, so callers never see null here, even before
            // AddDates runs.
            get => _dummyYearList ?? (_dummyYearList = new List<TimerClass>());
            set
            {
                _dummyYearList = value;
                OnPropertyChanged(nameof(dummyYearList));
            }
        }
        public bool IsCalendarDetailsVisible
        {
            get => _isCalendarDetailsVisible;
            set
            {
                _isCalendarDetailsVisible = value;
                OnPropertyChanged(nameof(IsCalendarDetailsVisible));
            }
        }
        public string CurrentMonthYear
        {
            get => _currentMonthYear;
            set
            {
                _currentMonthYear = value;
                OnPropertyChanged(nameof(CurrentMonthYear));
            }
        }
        private int _currentYear;
        public int CurrentYear
        {
            get => _currentYear;
            set
            {
                _currentYear = value;
                OnPropertyChanged(nameof(CurrentYear));
            }
        }
        private DateTime _currentDate;
        public DateTime CurrentDate
        {
            get => _currentDate;
            set
            {
                _currentDate = value;
                OnPropertyChanged(nameof(CurrentDate));
            }
        }


        public DateTime? SelectedDate
        {
            get => _selectedDate;
            set
            {
                _selectedDate = value;
                // Each change is forwarded to the linked appointment view model, so that view
                // model receives every date picked here, and the null set by CancelCommand.
                appointmentViewModel.SelectedDate = value;
                OnPropertyChanged(nameof(SelectedDate));
            }
        }

        private TimerClass hourSelected;
        public TimerClass HourSelected
        {
            get => hourSelected;
            set
            {
                // A null value is ignored, so the previous hour stays selected, but the change
                // notification is still raised.
                if (value != null)
                {
                    hourSelected = value;
                    // All hour items are unflagged first, so only the newly chosen item carries
                    // SelectedTime.
                    if (HourList != null)
                        HourList.ForEach(x => x.SelectedTime = false);

                    hourSelected.SelectedTime = true;
                    if (value != null && !string.IsNullOrEmpty(value.TimeString))
                        LoadHourMinuteTimeZone();
                }
            OnPropertyChanged(nameof(HourSelected));
            }
        }
        private TimerClass minuteSelecte;
        public TimerClass MinuteSelecte
        {
            get => minuteSelecte;
            set
            {
                // Unlike the hour setter, a null minute is stored, and LoadHourMinuteTimeZone then
                // shows "00" in its place.
                minuteSelecte = value;
                if (value != null)
                {
                    if (MinuteList != null)
                        MinuteList.ForEach(x => x.SelectedTime = false);
                    minuteSelecte.SelectedTime = true;
                    if (value != null && !string.IsNullOrEmpty(value.TimeString))
                        LoadHourMinuteTimeZone();
                }
                OnPropertyChanged(nameof(MinuteSelecte));
            }
        }
        private TimerClass ampmSelecte;

        public TimerClass AMPMSelecte
        {
            get => ampmSelecte;
            set
            {
                // This setter does not refresh TimeSpanLabel; each caller that changes the AM/PM
                // value calls LoadHourMinuteTimeZone itself afterwards.
                ampmSelecte = value;
                if (value != null)
                {
                    if (AmPmList != null)
                        AmPmList.ForEach(x => x.SelectedTime = false);

                    ampmSelecte.SelectedTime = true;
                }

                OnPropertyChanged(nameof(AMPMSelecte));
            }
        }
        private string _timeZoneSelect;
        public string TimeZoneSelect
        {
            get => _timeZoneSelect;
            set
            {
                _timeZoneSelect = value;
                OnPropertyChanged(nameof(TimeZoneSelect));
            }
        }

        private string _selectedDateInString;
        public string SelectedDateInString
        {
            get => _selectedDateInString;
            set
            {
                _selectedDateInString = value;
                OnPropertyChanged(nameof(SelectedDateInString));
            }
        }
        private string _tImeSpanLabel;
        public string TimeSpanLabel
        {
            get => _tImeSpanLabel;
            set
            {
                _tImeSpanLabel = value;
                OnPropertyChanged(nameof(TimeSpanLabel));
            }
        }
        private List<string> _weekList;
        public List<string> WeekList
        {
            get => _weekList ?? (_weekList = new List<string>());
            set
            {
                _weekList = value;
                OnPropertyChanged(nameof(WeekList));
            }
        }
        private List<TimerClass> _hourList;
        public List<TimerClass> HourList
        {
            get => _hourList ?? (_hourList = new List<TimerClass>());
            set
            {
                _hourList = value;
                OnPropertyChanged(nameof(HourList));
            }
        }
        private List<TimerClass> _minuteList;
        public List<TimerClass> MinuteList
        {
            get => _minuteList ?? (_minuteList = new List<TimerClass>());
            set
            {
                _minuteList = value;
                OnPropertyChanged(nameof(MinuteList));
            }
        }
        private List<TimerClass> _amPmList;
        public List<TimerClass> AmPmList
        {
            get => _amPmList ?? (_amPmList = new List<TimerClass>());
            set
            {
                _amPmList = value;
                OnPropertyChanged(nameof(AmPmList));
            }
        }
        private IList<int> selectedHourItemsIndex;
        public IList<int> SelectedHourItemsIndex
        {
            get => selectedHourItemsIndex;
            set
            {
                selectedHourItemsIndex = value;
                OnPropertyChanged(nameof(SelectedHourItemsIndex));
            }
        }
        private IList<int> selectedMinuteItemsIndex;
        public IList<int> SelectedMinuteItemsIndex
        {
            get => selectedMinuteItemsIndex;
            set
            {
                selectedMinuteItemsIndex = value;
                OnPropertyChanged(nameof(SelectedMinuteItemsIndex));
            }
        }
        private IList<int> selectedAMPMItemsIndex;
        public IList<int> SelectedAMPMItemsIndex
        {
            get => selectedAMPMItemsIndex;
            set
            {
                selectedAMPMItemsIndex = value;
                OnPropertyChanged(nameof(SelectedAMPMItemsIndex));
            }
        }
        private IList<int> selectedYearItemsIndex;
        public IList<int> SelectedYearItemsIndex
        {
            get => selectedYearItemsIndex;
            set
            {
                selectedYearItemsIndex = value;
                OnPropertyChanged(nameof(SelectedYearItemsIndex));
            }
        }
        private IList<int> allSelectedItemsIndex;
        public IList<int> AllSelectedItemsIndex
        {
            get => allSelectedItemsIndex;
            set
            {
                allSelectedItemsIndex = value;
                OnPropertyChanged(nameof(AllSelectedItemsIndex));
            }
        }
        private IList<int> twoRowSelectedItemsIndex;
        public IList<int> TwoRowSelectedItemsIndex
        {
            get => twoRowSelectedItemsIndex;
            set
            {
                twoRowSelectedItemsIndex = value;
                OnPropertyChanged(nameof(TwoRowSelectedItemsIndex));
            }
        }
        private bool _isFullDayorAmPM = true;
        public bool IsFullDayorAmPM
        {
            get => _isFullDayorAmPM;
            set
            {
                _isFullDayorAmPM = value;
                // Keeps the AM/PM column visible only in 12-hour mode; every write to this
                // property also rewrites IsAmPMVisibal.
                IsAmPMVisibal = !_isFullDayorAmPM;
                OnPropertyChanged(nameof(IsFullDayorAmPM));
            }
        }

        private bool _isAmPMVisibal;
        public bool IsAmPMVisibal
        {
            get => _isAmPMVisibal;
            set
            {
                _isAmPMVisibal = value;
                OnPropertyChanged(nameof(IsAmPMVisibal));
            }
        }
        private Double _gridSize;
        public Double GridSize
        {
            get => _gridSize;
            set
            {
                _gridSize = value;
                OnPropertyChanged(nameof(GridSize));
            }
        }
        /// <summary>
        /// Both styles are read from the application resources when the object is built;
        /// StatusButtonCommand later swaps them to mark which of the two time-format buttons is
        /// active.
        /// </summary>
        private Style _statusOpenStyle = (Style)Application.Current.Resources["TaskSwitchButton"];
        public Style StatusOpenStyle
        {
            get => _statusOpenStyle;
            set
            {
                _statusOpenStyle = value;
                OnPropertyChanged(nameof(StatusOpenStyle));
            }
        }
        private Style _statusDraftStyle = (Style)Application.Current.Resources["TaskSwitchButtonInActive"];
        public Style StatusDraftStyle
        {
            get => _statusDraftStyle;
            set
            {
                _statusDraftStyle = value;
                OnPropertyChanged(nameof(StatusDraftStyle));
            }
        }

        public Command TodayCommand { get; }
        /// <summary>
        /// Each wheel command takes a tuple whose second item is the picked row and whose third
        /// item is the list of selected rows, one per wheel column.
        /// </summary>
        public Command<(int, int, IList<int>)> HourSelectedtCommand { get; }
        public Command<(int, int, IList<int>)> MinuteSelectedtCommand { get; }
        public Command<(int, int, IList<int>)> YearSelectedtCommand { get; }
        public Command<(int, int, IList<int>)> AMPMSelectedtCommand { get; }
        public Command<(int, int, IList<int>)> AllSelectedtCommand { get; }
        public Command<(int, int, IList<int>)> TwoRowSelectedtCommand { get; }

        /// <summary>
        /// Only one of these is assigned: MultiTwoItemSource holds the hour and minute wheels in
        /// 24-hour mode, and MultiItemSource adds the AM/PM wheel in 12-hour mode.
        /// </summary>
        public IReadOnlyCollection<ObservableCollection<TimerClass>> MultiItemSource { get; }
        public IReadOnlyCollection<ObservableCollection<TimerClass>> MultiTwoItemSource { get; }


        /// <summary>
        /// Builds the lists and cache first, then selects the hour, minute and year from the given
        /// date, then starts filling the grid. The commands are created last, so they are null if
        /// an earlier step throws; the exception is then shown.
        /// </summary>
        public CalendarPageViewModel(DateTime selectedDate, bool ispreviousSelectRestrict = false, AppointmentViewModel appointmentViewModel = null)
        {
            try
            {
                this.appointmentViewModel = appointmentViewModel;
                IspreviousSelectRestrict = ispreviousSelectRestrict;
                selectedDateValue = selectedDate;
                GridSize = (Application.Current.MainPage.Width) / 8;
                // This must come before LoadList, because the mode decides whether HourList gets
                // 24 or 13 entries.
                IsFullDayorAmPM = !App.IsTwelveTimeFormat;
                IsAmPMVisibal = !IsFullDayorAmPM;
                AddDates();
                LoadList();
                // In 12-hour mode hours above 12 are reduced by 12. For example, 15:40 gives hour
                // 3, which matches "03"; 00:10 keeps 0, and 12:00 keeps 12.
                int hourValue = IsFullDayorAmPM ? selectedDate.Hour : (selectedDate.Hour > 12 ? selectedDate.Hour - 12 : selectedDate.Hour);
                HourSelected = HourList.FirstOrDefault(x => x.TimeString == hourValue.ToString("d2"));
                // Each HourList entry's number equals its index, so the hour value doubles as the
                // wheel row; the same holds for minutes.
                SelectedHourItemsIndex = new List<int>() { Convert.ToInt32(HourSelected.TimeString) };
                MinuteSelecte = MinuteList.FirstOrDefault(x => x.TimeString == selectedDate.Minute.ToString("d2"));

                if (string.IsNullOrEmpty(HourSelected.TimeString))
                {
                    HourSelected.TimeString = selectedDate.Hour.ToString();
                    HourSelected.SelectedTime = true;
                }
                if (string.IsNullOrEmpty(MinuteSelecte.TimeString))
                {
                    MinuteSelecte.TimeString = selectedDate.Minute.ToString();
                    MinuteSelecte.SelectedTime = true;
                }
                SelectedMinuteItemsIndex = new List<int>() { Convert.ToInt32(MinuteSelecte.TimeString) };
                // Marks only the year of the given date in the year list.
                if (dummyYearList != null)
                {
                    dummyYearList.ForEach(x => x.SelectedTime = false);
                    var pickedYear = dummyYearList.FirstOrDefault(x => x.TimeString == selectedDate.Year.ToString());
                    pickedYear.SelectedTime = true;
                }
                if (!App.IsTwelveTimeFormat)
                {
                    // In 24-hour mode the two-column wheel gets its hour and minute rows, for
                    // example 19:30 gives {19, 30}.
                    TwoRowSelectedItemsIndex = new List<int>() { Convert.ToInt32(HourSelected.TimeString), Convert.ToInt32(MinuteSelecte.TimeString) };
                }
                // Three rows for the hour, minute and AM/PM wheel, with AM as row 0 and PM as row
                // 1 as in AmPmList; 15:40 in 12-hour mode gives {3, 40, 1}.
                AllSelectedItemsIndex = new List<int>() { Convert.ToInt32(HourSelected.TimeString), Convert.ToInt32(MinuteSelecte.TimeString),
                selectedDate.ToString("tt").ToUpper() == "AM"? 0: 1 };

                // YearList is the reverse of dummyYearList, so the row is Count - 1 minus the
                // ascending index. For the current year Y the list runs from Y-100 to Y+30, 131
                // entries; Y is at index 100, giving row 130 - 100 = 30.
                SelectedYearItemsIndex = new List<int>() {
                        dummyYearList.Count-1 - dummyYearList.FindIndex(x => x.TimeString == selectedDate.Year.ToString()) };
                // The task is not awaited, so the grid fills after the constructor returns. Errors
                // inside it are shown by BindDatesAsync itself.
                _ = BindDatesAsync(selectedDate.Year, selectedDate.Month, selectedDate.ToString("MMM"), selectedDate);
                // Builds TimeSpanLabel from the hour and minute just selected; in 12-hour mode it
                // is built again below once AM/PM is known.
                LoadHourMinuteTimeZone();

                WheelHour = HourList.ToObservableCollection();
                WheelMinute = MinuteList.ToObservableCollection();
                WHeelAMPM = AmPmList.ToObservableCollection();

                // Sets the visibility flags again for the mode chosen by App.IsTwelveTimeFormat.
                if (IsFullDayorAmPM)
                {
                    MultiTwoItemSource = new[] {
                   WheelHour,
                   WheelMinute,
                    };
                    IsFullDayorAmPM = true;
                    IsAmPMVisibal = false;
                }
                else
                {
                    IsFullDayorAmPM = false;
                    IsAmPMVisibal = true;
                    MultiItemSource = new[] {
                    WheelHour,
                    WheelMinute,
                    WHeelAMPM,
                    };
                }

                HourSelectedtCommand = new Command<(int, int, IList<int>)>(tuple =>
                {
                    // The picked row number is formatted as two digits to find the matching hour
                    // item, for example row 7 finds "07".
                    if (HourList != null)
                        HourSelected = HourList.FirstOrDefault(x => x.TimeString == tuple.Item2.ToString("d2"));
                    SelectedHourItemsIndex = tuple.Item3;

                });
                MinuteSelectedtCommand = new Command<(int, int, IList<int>)>(tuple =>
                {
                    if (MinuteList != null)
                        MinuteSelecte = MinuteList.FirstOrDefault(x => x.TimeString == tuple.Item2.ToString("d2"));
                    SelectedMinuteItemsIndex = tuple.Item3;

                });
                AMPMSelectedtCommand = new Command<(int, int, IList<int>)>(tuple =>
                {
                    // The row indexes AmPmList directly: 0 is AM, 1 is PM.
                    if (AmPmList != null)
                        AMPMSelecte = AmPmList[tuple.Item2];
                    selectedAMPMItemsIndex = tuple.Item3;
                    // The AM/PM setter does not update the label, so it is rebuilt here once an
                    // hour is set.
                    if (HourSelected != null && !string.IsNullOrEmpty(HourSelected.TimeString))
                        LoadHourMinuteTimeZone();
                });

                if (App.IsTwelveTimeFormat)
                {
                    if (AmPmList != null)
                    {
                        // AM/PM is taken from the given date's "tt" designator, and the label is
                        // built again because the setter does not do it.
                        selectedAMPMItemsIndex =
                         new List<int>() { selectedDate.ToString("tt").ToUpper() == "AM" ? 0 : 1 };
                        AMPMSelecte = AmPmList.FirstOrDefault(x => x.TimeString == selectedDate.ToString("tt").ToUpper());
                        LoadHourMinuteTimeZone();
                    }
                }

                // Used by the three-column wheel: the third tuple item holds the hour, minute and
                // AM/PM rows in that order, and any exception while reading them is swallowed.
                AllSelectedtCommand = new Command<(int, int, IList<int>)>(tuple =>
                {
                    try
                    {
                        if (HourList != null)
                            HourSelected = HourList.FirstOrDefault(x => x.TimeString == tuple.Item3[0].ToString("d2"));
                        if (MinuteList != null)
                            MinuteSelecte = MinuteList.FirstOrDefault(x => x.TimeString == tuple.Item3[1].ToString("d2"));
                        if (AmPmList != null)
                        {
                            AMPMSelecte = AmPmList[tuple.Item3[2]];
                            if (HourSelected != null && !string.IsNullOrEmpty(HourSelected.TimeString))
                                LoadHourMinuteTimeZone();
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                });
                // Jumps the grid to today's month and selects today. BindDatesAsync clears the
                // highlight across the whole shared cache first, because any month's day could be
                // marked.
                TodayCommand = new Command(() =>
                {
                    DateTime SelectFirstDate = DateTime.Today;
                    _ = BindDatesAsync(SelectFirstDate.Year, SelectFirstDate.Month, SelectFirstDate.Date.ToString("MMM"), SelectFirstDate.Date);

                });
                // Used by the two-column 24-hour wheel: the third tuple item holds the hour and
                // minute rows.
                TwoRowSelectedtCommand = new Command<(int, int, IList<int>)>(tuple =>
                {
                    try
                    {
                        if (HourList != null)
                            HourSelected = HourList.FirstOrDefault(x => x.TimeString == tuple.Item3[0].ToString("d2"));
                        if (MinuteList != null)
                            MinuteSelecte = MinuteList.FirstOrDefault(x => x.TimeString == tuple.Item3[1].ToString("d2"));

                    }
                    catch (Exception ex)
                    {

                    }
                });
                YearSelectedtCommand = new Command<(int, int, IList<int>)>(tuple =>
                {
                    // The picked row indexes YearList, which is in descending order, so row 0 is
                    // MaxYear.
                    var item = new TimerClass();
                    if (YearList != null)
                        item = YearList[tuple.Item2];
                    SelectedYearItemsIndex = tuple.Item3;
                    // YearList was filled from dummyYearList with the same TimerClass objects, so
                    // clearing the flags here also clears them on the wheel items.
                    dummyYearList.ForEach(x => x.SelectedTime = false);
                    item.SelectedTime = true;
                    int pickedYear = Convert.ToInt32(item.TimeString);
                    // A new year is applied only while a date is selected, keeping the selected
                    // month and day.
                    if (pickedYear > 0)
                    {
                        if (SelectedDate != null)
                        {
                            DateTime pickedDateTime;
                            try
                            {
                                pickedDateTime = new DateTime(pickedYear, SelectedDate.Value.Month, SelectedDate.Value.Day);
                            }
                            catch (ArgumentOutOfRangeException eex)
                            {
                                // A day missing from the picked year falls back one day: 29 Feb
                                // 2024 with 2023 picked becomes 28 Feb 2023.
                                pickedDateTime = new DateTime(pickedYear, SelectedDate.Value.Month, SelectedDate.Value.Day - 1);
                                // Day Out Of Range
                            }

                            _ = BindDatesAsync(pickedYear, pickedDateTime.Month, pickedDateTime.ToString("MMM"), pickedDateTime);
                            IsCalendarDetailsVisible = true;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");
            }
        }
        public CalendarPageViewModel()
        {
        }
        /// <summary>
        /// Repeats the constructor's list building and time selection from selectedDateValue, using
        /// the 24-hour hour value directly; it does not redraw the grid, and any exception is
        /// ignored.
        /// </summary>
        void ReloadMethod()
        {
            try
            {
                AddDates();
                LoadList();
                HourSelected = HourList.FirstOrDefault(x => x.TimeString == selectedDateValue.Hour.ToString("d2"));
                SelectedHourItemsIndex = new List<int>() { Convert.ToInt32(HourSelected.TimeString) };
                MinuteSelecte = MinuteList.FirstOrDefault(x => x.TimeString == selectedDateValue.Minute.ToString("d2"));

                if (string.IsNullOrEmpty(HourSelected.TimeString))
                {
                    HourSelected.TimeString = selectedDateValue.Hour.ToString();
                    HourSelected.SelectedTime = true;
                }
                if (string.IsNullOrEmpty(MinuteSelecte.TimeString))
                {
                    MinuteSelecte.TimeString = selectedDateValue.Minute.ToString();
                    MinuteSelecte.SelectedTime = true;
                }
                SelectedMinuteItemsIndex = new List<int>() { Convert.ToInt32(MinuteSelecte.TimeString) };
                if (dummyYearList != null)
                {
                    dummyYearList.ForEach(x => x.SelectedTime = false);
                    var pickedYear = dummyYearList.FirstOrDefault(x => x.TimeString == selectedDateValue.Year.ToString());
                    pickedYear.SelectedTime = true;
                }
                SelectedYearItemsIndex = new List<int>() {
                        dummyYearList.Count+1 - dummyYearList.FindIndex(x => x.TimeString == selectedDateValue.Year.ToString()) };


                LoadHourMinuteTimeZone();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// When true, CurrentDateCommand ignores days before today.
        /// </summary>
        bool IspreviousSelectRestrict;
        /// <summary>
        /// The date passed to the constructor, kept for ReloadMethod.
        /// </summary>
        DateTime selectedDateValue;
        public ICommand StatusButtonCommand
        {
            get
            {
                // The command is created on first read and then reused. The parameter "true"
                // switches to 24-hour mode and any other value to 12-hour mode, swapping the two
                // button styles to match.
                return _statusButtonCommand ?? (_statusButtonCommand = new Command<string>((obj) =>
                {
                    if (obj == "true")
                    {
                        IsFullDayorAmPM = true;
                        StatusDraftStyle = (Style)Application.Current.Resources["TaskSwitchButton"];
                        StatusOpenStyle = (Style)Application.Current.Resources["TaskSwitchButtonInActive"];
                    }
                    else
                    {
                        IsFullDayorAmPM = false;
                        StatusDraftStyle = (Style)Application.Current.Resources["TaskSwitchButtonInActive"];
                        StatusOpenStyle = (Style)Application.Current.Resources["TaskSwitchButton"];
                    }
                }));
            }
            set
            {
                _statusButtonCommand = value;
            }
        }
        private ICommand _statusButtonCommand;
        /// <summary>
        /// Builds TimeSpanLabel from the selected hour, minute and AM/PM item, and swallows any
        /// exception.
        /// </summary>
        private void LoadHourMinuteTimeZone()
        {
            try
            {
                // In 12-hour mode, 7:30 in the afternoon gives "07 : 30 PM"; in 24-hour mode it
                // gives "19 : 30 " with a trailing space. A missing minute shows as "00" and a
                // missing AM/PM as "AM".
                if (HourSelected != null && !string.IsNullOrEmpty(HourSelected.TimeString))
                    TimeSpanLabel = HourSelected.TimeString + " : " + (MinuteSelecte != null ? MinuteSelecte.TimeString : "00") + " " + (App.IsTwelveTimeFormat ? (AMPMSelecte != null ? AMPMSelecte.TimeString : "AM") : "");
                else
                    TimeSpanLabel = HourSelected.TimeString + " : " + MinuteSelecte.TimeString + " " + (App.IsTwelveTimeFormat ? (AMPMSelecte != null ? AMPMSelecte.TimeString : "AM") : "");
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Rebuilds the picker lists with new objects, so the selected hour, minute and AM/PM items
        /// must be looked up again after each call.
        /// </summary>
        private void LoadList()
        {
            HourList = new List<TimerClass>();
            MinuteList = new List<TimerClass>();
            // 24-hour mode gives hours 00 to 23; 12-hour mode gives 00 to 12, thirteen entries.
            // Each item's number equals its index.
            for (int i = 0; i < (IsFullDayorAmPM ? 24 : 13); i++)
            {
                HourList.Add(new TimerClass() { TimeString = i.ToString("D2"), SelectedTime = false });
            }
            for (int a = 0; a < 60; a++)
            {
                MinuteList.Add(new TimerClass() { TimeString = a.ToString("D2"), SelectedTime = false });
            }
            AmPmList = new List<TimerClass>();
            // AM must stay at index 0 and PM at index 1; the wheel commands and the constructor
            // index AmPmList by those numbers.
            AmPmList.Add(new TimerClass() { TimeString = "AM", SelectedTime = false });
            AmPmList.Add(new TimerClass() { TimeString = "PM", SelectedTime = false });

            // Column labels in the same Sunday-first order that BindDatesAsync uses for its
            // groups.
            WeekList = new List<string>();
            WeekList.Add("SUN");
            WeekList.Add("MON");
            WeekList.Add("TUE");
            WeekList.Add("WED");
            WeekList.Add("THU");
            WeekList.Add("FRI");
            WeekList.Add("SAT");
        }
        /// <summary>
        /// A weekend day is a holiday. A day is also a holiday when any slot configuration for that
        /// date is marked unavailable, even if it falls on a weekday.
        /// </summary>
        private static bool IsHolidayDate(CalendarModel day)
        {
            // When App.AppointmentSlotConfigurations is null, the null-conditional gives null, so
            // only the weekend test counts.
            return day.DayName == "Sat" || day.DayName == "Sun"
                || App.AppointmentSlotConfigurations?.FirstOrDefault(x => x.ConfigDate.Date == day.Date && (!x.IsAvailable)) != null;
        }
        /// <summary>
        /// Sets the year bounds, fills or refreshes the shared day cache, builds the ascending year
        /// list if it is empty, and appends the years in descending order to YearList.
        /// </summary>
        private void AddDates()
        {
            // For current year Y the range is Y-100 to Y+30 inclusive, 131 years; every cached day
            // and every year item lies in this range.
            MaxYear = DateTime.Now.Year + 30;
            MinYear = DateTime.Now.Year - 100;
            if (dummyYearList == null)
            {
                dummyYearList = new List<TimerClass>();
            }
            if (_staticCalendarList == null)
                _staticCalendarList = new List<CalendarModel>();

            // The cache is filled only while it is empty. Holiday flags, including those from
            // App.AppointmentSlotConfigurations, are worked out again below each time it is reused.
            if (_staticCalendarList.Count == 0)
            {
                // Days are added year by year and month by month in date order, so a month's days
                // lie next to each other in the cache, with day 1 first.
                for (int year = MinYear; year <= MaxYear; year++)
                {
                    for (int mont = 1; mont <= 12; mont++)
                    {
                        var days = DateTime.DaysInMonth(year, mont);
                        List<CalendarModel> MonthList = new List<CalendarModel>();
                        for (int day = 1; day <= days; day++)
                        {
                            var date = new DateTime(year, mont, day);
                            var calendarDay = new CalendarModel();
                            calendarDay.Date = date;
                            calendarDay.Year = year;
                            calendarDay.Month = mont;
                            calendarDay.DateInNumber = day;
                            calendarDay.DateInNumberStr = day.ToString() ?? "";
                            // The invariant culture's names match the grid's column headers in
                            // any device language.
                            calendarDay.DayName = date.ToString("ddd", System.Globalization.CultureInfo.InvariantCulture);
                            calendarDay.HolidayDate = IsHolidayDate(calendarDay);
                            MonthList.Add(calendarDay);

                        }
                        _staticCalendarList.AddRange(MonthList);

                    }
                    // One year item is added after each year's months, keeping dummyYearList in
                    // ascending order.
                    dummyYearList.Add(new TimerClass() { TimeString = year.ToString(), SelectedTime = false });
                }

            }
            else
            {
                // A new instance reusing the static cache starts with an empty year list, so the
                // years are rebuilt here without touching the days.
                if (dummyYearList.Count == 0)
                {
                    for (int year = MinYear; year <= MaxYear; year++)
                    {
                        dummyYearList.Add(new TimerClass() { TimeString = year.ToString(), SelectedTime = false });

                    }
                }
                // The today highlight left by an earlier page is removed before this page marks
                // its own date.
                _staticCalendarList.Where(f => f.CurrentDate).ToList().ForEach(f => f.CurrentDate = false);
                _staticCalendarList.ForEach(f => f.HolidayDate = IsHolidayDate(f));
            }

            // Years are sorted as strings, which matches numeric order while every year has four
            // digits.
            YearList.AddRange(dummyYearList.OrderByDescending(s => s.TimeString).ToList(), NotifyCollectionChangedAction.Add);
        }
        /// <summary>
        /// Redraws the grid for one month. When newDate is given, it also highlights that day and
        /// updates SelectedDate, CurrentDate, CurrentYear and the date text. With null, only the
        /// grid and heading change. Errors are shown in an alert.
        /// </summary>
        public async Task BindDatesAsync(int year, int month, string MonthName, DateTime? newDate)
        {
            try
            {
                IsBusy = true;
                // The old month is removed first, so the grid is empty while the new columns are
                // added one by one.
                CalendarList.Clear();
                bool isFoundStartDate = false;
                var DaysInMonth = DateTime.DaysInMonth(year, month);
                // The heading joins the given month name and the year with two spaces, for example
                // "Mar  2024".
                CurrentMonthYear = MonthName + "  " + year.ToString();
                // A year outside the cache gives no days, so the grid stays empty while the
                // heading still changes.
                var dates = _staticCalendarList.Where(f => f.Year == year && f.Month == month).ToList();
                if (dates.Count > 0)
                {
                    if (newDate != null)
                    {
                        // The highlight is cleared across the whole shared cache, not just this
                        // month, so only one day is ever marked; then the day of newDate is
                        // marked.
                        _staticCalendarList.Where(f => f.CurrentDate).ToList().ForEach(f => f.CurrentDate = false);
                        dates.Where(f => f.DateInNumber == newDate?.Day).FirstOrDefault().CurrentDate = true;
                        SelectedDate = newDate.Value;
                        CurrentDate = newDate.Value;
                        CurrentYear = year;
                        SelectedDateInString = CurrentDate.ToString("ddd, dd MMM yyyy");
                    }

                    // Day 1's weekday, lowercased, for example "wed", decides which columns need a
                    // blank leading cell.
                    string startDayName = dates.Where(f => f.DateInNumber == 1).FirstOrDefault().DayName.ToLower();
                    List<CalendarModel> dateList = new List<CalendarModel>();


                    var header = new CalendarHeader { DayName = "Sun" };
                    // Columns before the weekday of day 1 get one empty model as a placeholder,
                    // and the flag stays set from that column on. For a month starting on
                    // Wednesday, Sunday, Monday and Tuesday get a blank first cell, so day 1 lines
                    // up in the first row.
                    if (startDayName != header.DayName.ToLower() && !isFoundStartDate)
                        dateList.Add(new CalendarModel() { });
                    else
                        isFoundStartDate = true;
                    dateList.AddRange(dates.Where(f => f.DayName.ToLower() == header.DayName.ToLower()).ToList());
                    // The first await returns control to the caller, so callers that discard the
                    // task go on while the columns are added, with a 20 ms pause before each.
                    await Task.Delay(20);
                    CalendarList.Add(new Xamarin.CommunityToolkit.ObjectModel.Grouping<CalendarHeader, CalendarModel>(header, dateList));
                    dateList.Clear();

                    header = new CalendarHeader { DayName = "Mon" };
                    if (startDayName != header.DayName.ToLower() && !isFoundStartDate)
                        dateList.Add(new CalendarModel() { });
                    else
                        isFoundStartDate = true;
                    dateList.AddRange(dates.Where(f => f.DayName.ToLower() == header.DayName.ToLower()).ToList());
                    await Task.Delay(20);
                    CalendarList.Add(new Xamarin.CommunityToolkit.ObjectModel.Grouping<CalendarHeader, CalendarModel>(header, dateList));
                    dateList.Clear();

                    header = new CalendarHeader { DayName = "Tue" };
                    if (startDayName != header.DayName.ToLower() && !isFoundStartDate)
                        dateList.Add(new CalendarModel() { });
                    else
                        isFoundStartDate = true;
                    dateList.AddRange(dates.Where(f => f.DayName.ToLower() == header.DayName.ToLower()).ToList());
                    await Task.Delay(20);
                    CalendarList.Add(new Xamarin.CommunityToolkit.ObjectModel.Grouping<CalendarHeader, CalendarModel>(header, dateList));
                    dateList.Clear();

                    header = new CalendarHeader { DayName = "Wed" };
                    if (startDayName != header.DayName.ToLower() && !isFoundStartDate)
                        dateList.Add(new CalendarModel() { });
                    else
                        isFoundStartDate = true;
                    dateList.AddRange(dates.Where(f => f.DayName.ToLower() == header.DayName.ToLower()).ToList());
                    await Task.Delay(20);
                    CalendarList.Add(new Xamarin.CommunityToolkit.ObjectModel.Grouping<CalendarHeader, CalendarModel>(header, dateList));
                    dateList.Clear();

                    header = new CalendarHeader { DayName = "Thu" };
                    if (startDayName != header.DayName.ToLower() && !isFoundStartDate)
                        dateList.Add(new CalendarModel() { });
                    else
                        isFoundStartDate = true;
                    dateList.AddRange(dates.Where(f => f.DayName.ToLower() == header.DayName.ToLower()).ToList());
                    await Task.Delay(20);
                    CalendarList.Add(new Xamarin.CommunityToolkit.ObjectModel.Grouping<CalendarHeader, CalendarModel>(header, dateList));
                    dateList.Clear();

                    header = new CalendarHeader { DayName = "Fri" };
                    if (startDayName != header.DayName.ToLower() && !isFoundStartDate)
                        dateList.Add(new CalendarModel() { });
                    else
                        isFoundStartDate = true;
                    dateList.AddRange(dates.Where(f => f.DayName.ToLower() == header.DayName.ToLower()).ToList());
                    CalendarList.Add(new Xamarin.CommunityToolkit.ObjectModel.Grouping<CalendarHeader, CalendarModel>(header, dateList));
                    dateList.Clear();

                    header = new CalendarHeader { DayName = "Sat" };
                    if (startDayName != header.DayName.ToLower() && !isFoundStartDate)
                        dateList.Add(new CalendarModel() { });
                    else
                        isFoundStartDate = true;
                    dateList.AddRange(dates.Where(f => f.DayName.ToLower() == header.DayName.ToLower()).ToList());
                    await Task.Delay(20);
                    CalendarList.Add(new Xamarin.CommunityToolkit.ObjectModel.Grouping<CalendarHeader, CalendarModel>(header, dateList));
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("alert", ex.Message, "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each read creates a new command. Placeholder cells have no DayName, so tapping them does
        /// nothing.
        /// </summary>
        public ICommand CurrentDateCommand
        {
            get
            {
                return new Command<CalendarModel>((item) =>
                {
                    if (item?.DayName != null)
                    {
                        if (IspreviousSelectRestrict)
                        {
                            // Only days strictly before today are refused; today itself can still
                            // be picked.
                            if (DateTime.Compare(DateTime.Now.Date, item.Date) > 0)
                                return;
                        }
                        // The highlight is cleared across the whole shared cache before the tapped
                        // day is marked, so only one day is highlighted, whichever month it
                        // belongs to.
                        _staticCalendarList.Where(f => f.CurrentDate).ToList().ForEach(f => f.CurrentDate = false);
                        CurrentDate = item.Date;
                        CurrentYear = item.Date.Year;
                        item.CurrentDate = true;
                        // The tapped day's holiday flag, worked out in AddDates, is passed to the
                        // appointment view model along with the date.
                        appointmentViewModel.IsHolidayDate = item.HolidayDate;

                        SelectedDateInString = item.Date.ToString("ddd, dd MMM yyyy");
                        // SelectedDate is set last; its setter forwards the date to the
                        // appointment view model.
                        SelectedDate = CurrentDate;
                    }
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Clearing the selection also passes null to the appointment view model, and
                    // makes both year commands do nothing until a new day is picked.
                    SelectedDate = null;
                });
            }
        }

        public ICommand NextMonthCommand
        {
            get
            {
                return new Command(() =>
                {
                    if (!IsBusy)
                    {
                        bool DisableButton = false;
                        // Moving forward stops at December of MaxYear, the last month in the
                        // cache.
                        if (MaxYear == CurrentDate.Year)
                            if ((CurrentDate.Month == 12))
                                DisableButton = true;
                        if (!DisableButton)
                        {
                            // AddMonths keeps the day where it can and clamps it otherwise: 31 Jan
                            // 2024 becomes 29 Feb 2024. Passing null to BindDatesAsync leaves the
                            // highlighted day and SelectedDate unchanged.
                            CurrentDate = CurrentDate.Date.AddMonths(1);
                            _ = BindDatesAsync(CurrentDate.Year, CurrentDate.Month, CurrentDate.ToString("MMM"), null);
                        }
                    }
                });
            }
        }

        public ICommand PreviousMonthCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Like moving forward, taps are ignored while a month is still being drawn.
                    if (IsBusy)
                        return;
                    bool DisableButton = false;
                    // Moving back stops at January of MinYear, the first month in the cache.
                    if (MinYear == CurrentDate.Year)
                        if ((CurrentDate.Month == 1))
                            DisableButton = true;
                    if (!DisableButton)
                    {
                        CurrentDate = CurrentDate.Date.AddMonths(-1);
                        _ = BindDatesAsync(CurrentDate.Year, CurrentDate.Month, CurrentDate.ToString("MMM"), null);
                    }
                });
            }
        }
        /// <summary>
        /// Same steps as YearSelectedtCommand, but takes the tapped year item itself instead of a
        /// wheel row.
        /// </summary>
        public ICommand YearSelectionCommand
        {
            get
            {
                return new Command<TimerClass>((item) =>
                {
                    dummyYearList.ForEach(x => x.SelectedTime = false);
                    item.SelectedTime = true;
                    int pickedYear = Convert.ToInt32(item.TimeString);
                    if (pickedYear > 0)
                    {
                        if (SelectedDate != null)
                        {
                            DateTime pickedDateTime;
                            try
                            {
                                pickedDateTime = new DateTime(pickedYear, SelectedDate.Value.Month, SelectedDate.Value.Day);
                            }
                            catch (ArgumentOutOfRangeException eex)
                            {
                                // A day missing from the picked year falls back one day, for
                                // example 29 Feb to 28 Feb.
                                pickedDateTime = new DateTime(pickedYear, SelectedDate.Value.Month, SelectedDate.Value.Day - 1);
                                // Day Out Of Range
                            }

                            _ = BindDatesAsync(pickedYear, pickedDateTime.Month, pickedDateTime.ToString("MMM"), pickedDateTime);
                            // The grid and details are shown again after the year is applied.
                            IsCalendarDetailsVisible = true;
                        }
                    }
                });
            }
        }
        public ICommand CLoseYearCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Each call flips between showing and hiding the calendar details.
                    IsCalendarDetailsVisible = !IsCalendarDetailsVisible;
                });
            }
        }
        public ICommand ShowYearListCommand
        {
            get
            {
                return new Command(() =>
                {

                });
            }
        }
        /// <summary>
        /// Raises PropertyChanged for the given name; when no name is passed, the calling member's
        /// name is used.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
