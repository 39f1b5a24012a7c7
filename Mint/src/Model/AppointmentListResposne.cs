/*
 * Shapes the appointment list returned by the host. AppointmentListResposne adds a data list to
 * the shared ResponseBaseClass fields. Each AppointmentViewList carries one appointment with its
 * customer, address, product lines and car. Most properties are plain and keep the value set at
 * load. Only IsVisibalButton and FullAddress raise change notifications, so a view updates only
 * when those two change.
 */
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.ObjectModel;
namespace Mint.Model
{
    public class AppointmentViewList : ObservableObject
    {

        private bool _isVisibalButton;
        private string _fullAddress;
        public int Id { get; set; }
        public int CarInfoId { get; set; }
        public int UserId { get; set; }
        public DateTime AppointmentDate { get; set; }
        //Appointment status enum {booked, cancelled, completed}
        public int AppointmentStatus { get; set; }
        public int ServiceLocationTimeSlotId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The money fields here are ints, unlike the decimal amounts on product types, so they
        /// cannot hold fractions.
        /// </summary>
        public int Amount { get; set; }
        public int DiscountAmount { get; set; }
        public int DiscountPercentage { get; set; }
        public int TotalAmount { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string CountryShortCode { get; set; }
        public string CountryName { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string SubLocality { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string EmailAddress { get; set; }
        public List<AppointmentProduct> AppointmentProducts { get; set; }
        public CarClass CarInfo { get; set; }
        /// <summary>
        /// The Status string and the numeric AppointmentStatus are separate properties, and nothing
        /// here keeps them consistent.
        /// </summary>
        public string Status { get; set; }
        public bool IsVisibalButton { get { return _isVisibalButton; } set { SetProperty(ref _isVisibalButton, value); } }
        /// <summary>
        /// FullAddress is not built from Address1, City and the other address parts. It keeps
        /// whatever value is assigned to it.
        /// </summary>
        public string FullAddress
        {
            get { return _fullAddress; }
            set
            {
                SetProperty(ref _fullAddress, value);
            }

        }
    }
    public class AppointmentListResposne: ResponseBaseClass
    {
        public List<AppointmentViewList> data { get; set; }
    }
}
