/*
 * Plain country entry with a name, dialling code and code, and no change notification.
 */
namespace Mint.Model
{
    public class CountryClass
    {
        public string Name { get; set; }
        public string Dial_code { get; set; }
        public string Code { get; set; }
    }
}
