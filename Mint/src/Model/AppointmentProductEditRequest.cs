/*
 * Request body for editing one product line of an appointment. Names are camelCase. id is a long,
 * while appointmentId and productId are ints. productType is a plain int rather than the
 * HostServices enum.
 */
using System;

namespace Mint.Model
{
    public class AppointmentProductEditRequest
    {
        
        public long id { get; set; }
        public string name { get; set; }
        public int appointmentId { get; set; }
        public int productId { get; set; }
        public decimal amount { get; set; }
        public decimal discount { get; set; }
        public double discountPercentage { get; set; }
        public int quantity { get; set; }
        public decimal totalAmount { get; set; }
        public bool isDeleted { get; set; }
        public DateTime createDate { get; set; }
        public DateTime modifiedDate { get; set; }
        public int productType { get; set; }
    }

}
