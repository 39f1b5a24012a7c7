namespace Mint.Model
{
    public class CarAddRequest
    {
        public string CarMake { get; set; }
        public string CarModel { get; set; }
        public string CarColor { get; set; }
        public string CarYear { get; set; }
        public string CarRegNumber { get; set; }
        public bool IsActive { get; set; }
        public int UserId { get; set; }
    }

    /// <summary>
    /// Sent for both delete and update; Id names the car.
    /// </summary>
    public class CarDeleteRequest : CarAddRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// The stored car as the add endpoint answers it.
    /// </summary>
    public class CarAddDetail : CarClass
    {
    }
}
