/*
 * Display items for a calendar view. CalendarHeader holds a day name. TimerClass holds a time
 * label and a selection flag. TimerClass implements INotifyPropertyChanged directly. SelectedTime
 * raises the event on every set, even when the value is unchanged, while TimeString raises none.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mint.Model
{
    public class CalendarHeader 
    {
        public string DayName { get; set; }
    }

    public class TimerClass : INotifyPropertyChanged
    {
        public string TimeString { get; set; }

        private bool _selectedTime;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool SelectedTime
        {
            get
            {
                return _selectedTime;
            }
            set
            {
                _selectedTime = value;

                OnPropertyChanged();
            }
        }
    }
}
