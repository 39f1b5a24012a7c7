/*
 * Bindable car record. Only IsSelected raises change notifications, so a list can toggle selection
 * in place while the other fields stay as loaded. IsActive and IsDeleted are nullable, which keeps
 * an absent value distinct from false.
 */
using Xamarin.CommunityToolkit.ObjectModel;
namespace Mint.Model
{
    public class CarClass : ObservableObject
    {
        private bool _isSelected;
        public int Id { get; set; }
        public string CarMake { get; set; }
        public string CarModel { get; set; }
        public string CarColor { get; set; }
        public string CarYear { get; set; }
        public string CarRegNumber { get; set; }
        public int UserId { get; set; }
        public bool? IsActive { get; set; }
        public bool? IsDeleted { get; set; }
        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value); } }
    }
}
