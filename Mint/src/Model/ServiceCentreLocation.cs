/*
 * Data shapes exchanged with the web API for finding service locations and booking appointment
 * time slots. Request types carry paging, distance coverage, postal code, date or ids, and
 * response types wrap their payload in a `data` property on top of ResponseBaseClass.
 * TimeSlotClass is the one type that raises change notifications, and only for selection,
 * enablement and display name, so a bound slot list can redraw as the user picks or the code
 * disables a slot; every other property is a plain auto-property.
 */
using System.Collections.Generic;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Mint.Model
{
    public class ServiceCentreLocation
    {
        public int ServiceLocationTimeSlotId { get; set; }
        public int ServiceLocationId { get; set; }
        public string ServiceLocationName { get; set; }
        public string ServiceLocationCity { get; set; }
        public string ServiceLocationPostalCode { get; set; }
        public int DistanceCoverage { get; set; }
        public int TruckInfoId { get; set; }
        public string TruckName { get; set; }
        /// <summary>
        /// Each location carries one nested slot object, whose own location fields repeat the ones
        /// on this class.
        /// </summary>
        public TimeSlotClass TimeSlot { get; set; }
        /// <summary>
        /// Coordinates arrive as strings while Distance is a number, so any distance maths must
        /// parse these first.
        /// </summary>
        public string Longitude { get; set; }
        public string Latitude { get; set; }
        public double Distance { get; set; }
        public bool IsApproved { get; set; }
    }

    public class ServiceLocationResposne : ResponseBaseClass
    {
        public List<ServiceCentreLocation> data { get; set; }
    }

    public class AppointmentSlotRequest
    {

        public PagerParams PagerParams { get; set; }
        public int DistanceCoverage { get; set; }
        public string PostalCode { get; set; }
        /// <summary>
        /// The date goes out as a string, and nothing here fixes its format.
        /// </summary>
        public string AppointmentDate { get; set; }

    }

    /// <summary>
    /// SetProperty from ObservableObject stores the value and raises PropertyChanged only when it
    /// differs from the old one.
    /// </summary>
    public class TimeSlotClass : ObservableObject
    {

        public int ServiceLocationTimeSlotId { get; set; }
        public int ServiceLocationId { get; set; }
        public string ServiceLocationName { get; set; }
        public string ServiceLocationCity { get; set; }
        public string ServiceLocationPostalCode { get; set; }
        public int DistanceCoverage { get; set; }
        public int TruckInfoId { get; set; }
        public string TruckName { get; set; }
        public string TimeSlot { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        /// <summary>
        /// This flag has no notification, so changing it after binding does not refresh the view by
        /// itself.
        /// </summary>
        public bool IsAlllocated { get; set; }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }
        private string _timeSlotDispalyName;
        public string TimeSlotDispalyName
        {
            get => _timeSlotDispalyName;
            set => SetProperty(ref _timeSlotDispalyName, value);
        }
    }

    public class AppointmentSlotClassResposne : ResponseBaseClass
    {
        public List<TimeSlotClass> data { get; set; }
    }
    public class AppointmentSaveResponse : ResponseBaseClass
    {
        /// <summary>
        /// The save reply echoes back the request shape as its data.
        /// </summary>
        public AppointmentSaveRequest data { get; set; }
    }
    public class AppointmentListRequest
    {
        public PagerParams PagerParams { get; set; }
        public int AppointmentId { get; set; }
        public int UserId { get; set; }
    }
}
