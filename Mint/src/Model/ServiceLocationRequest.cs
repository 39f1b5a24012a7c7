/*
 * Plain shape for a service location and its truck. Longitude and latitude are strings, so numeric
 * use needs parsing. The int and bool fields default to zero and false when unset.
 */
namespace Mint.Model
{
    public class ServiceLocationRequest
    {
        public int serviceLocationId { set; get; }
        public string serviceLocationName { set; get; }
        public string serviceLocationCity { set; get; }
        public string serviceLocationPostalCode { set; get; }
        public int distanceCoverage { set; get; }
        public bool isActive { set; get; }
        public string longitude { set; get; }
        public string latitude { set; get; }
        public int truckInfoId { set; get; }
        public string truckName { set; get; }
    }

   
}
