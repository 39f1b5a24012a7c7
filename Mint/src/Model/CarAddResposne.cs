/*
 * Response to adding a car: shared status fields plus one CarAddDetail in data.
 */
namespace Mint.Model
{
    public class CarAddResposne: ResponseBaseClass
    {
        public CarAddDetail data { get; set; }
    }
}
