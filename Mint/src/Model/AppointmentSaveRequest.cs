/*
 * Data shapes for booking and editing appointments and for day availability.
 * AppointmentSaveRequest carries a new booking, with its products as AppointmentProduct lines and
 * the car named only by CarInfoId. EditApointmentRequest carries an edit, with the car's details
 * nested in CarInfoEditAppointmentRequest and its own product line type.
 * AppointmentSlotConfiguration lists one flag per date, which App keeps in
 * AppointmentSlotConfigurations.
 */
using System;
using System.Collections.Generic;

namespace Mint.Model
{
    /// <summary>
    /// A product line of an appointment: the product itself, with ProductId naming it.
    /// </summary>
    public class AppointmentProduct : ProductClass
    {
        /// <summary>
        /// The only member added to ProductClass; all other product details are inherited.
        /// </summary>
        public int ProductId { get; set; }
    }

    /// <summary>
    /// Members here are PascalCase, unlike EditApointmentRequest's, even where the two share a
    /// field.
    /// </summary>
    public class AppointmentSaveRequest
    {
        public int Id { get; set; }
        public int CarInfoId { get; set; }
        public int UserId { get; set; }
        public DateTime AppointmentDate { get; set; }
        public int AppointmentStatus { get; set; }
        public int ServiceLocationTimeSlotId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Nothing here ties TotalAmount to Amount minus DiscountAmount; each is whatever the
        /// sender sets.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string CountryShortCode { get; set; }
        public string CountryName { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// Coordinates are held as strings, not numbers.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public List<AppointmentProduct> AppointmentProducts { get; set; }
    }

    /// <summary>
    /// Property names go into the JSON as written, like AppointmentProductEditRequest's.
    /// </summary>
    public class EditApointmentRequest
    {
        /// <summary>
        /// Id, Latitude and Longitude start with a capital letter while every other member is
        /// camelCase, so their keys differ in case from the rest.
        /// </summary>
        public int Id { get; set; }
        public int carInfoId { get; set; }
        public int userId { get; set; }
        public DateTime appointmentDate { get; set; }
        public int appointmentStatus { get; set; }
        public int serviceLocationTimeSlotId { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public decimal amount { get; set; }
        public decimal discountAmount { get; set; }
        public decimal totalAmount { get; set; }
        public string countryCode { get; set; }
        public string phoneNumber { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string address3 { get; set; }
        public string countryShortCode { get; set; }
        public string countryName { get; set; }
        public string postalCode { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string emailAddress { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        /// <summary>
        /// An edit nests the car's details, while a new booking names the car only by CarInfoId.
        /// </summary>
        public CarInfoEditAppointmentRequest carInfo { get; set; }
        /// <summary>
        /// Product lines use AppointmentProductEditRequest here, not the AppointmentProduct of a
        /// new booking.
        /// </summary>
        public List<AppointmentProductEditRequest> appointmentProducts { get; set; }
    }

    /// <summary>
    /// The same five car fields as CarAddRequest, in camelCase, without IsActive or UserId.
    /// </summary>
    public class CarInfoEditAppointmentRequest
    {
        public string carMake { get; set; }
        public string carModel { get; set; }
        public string carColor { get; set; }
        public string carYear { get; set; }
        public string carRegNumber { get; set; }
    }

    /// <summary>
    /// One day's availability; a day that is not available is a holiday in the calendar.
    /// </summary>
    public class AppointmentSlotConfiguration
    {
        public DateTime ConfigDate { get; set; }
        public bool IsAvailable { get; set; }
    }
}
