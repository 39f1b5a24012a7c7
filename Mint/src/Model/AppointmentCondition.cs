/*
 * Bindable condition entry. Id, Text and SubText are plain values. IsSelected, ReadMore and
 * IsExpand raise change notifications through SetProperty, so a bound view follows toggling.
 * ReadMore starts with a default label.
 */
using Xamarin.CommunityToolkit.ObjectModel;
namespace Mint.Model
{
    public class AppointmentCondition : ObservableObject
    {
        private bool _isSelected;
        public int Id { get; set; }
        public string Text { get; set; }
        public string SubText { get; set; }
        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value); } }

        private string _readMore = "Read More...";
        public string ReadMore { get { return _readMore; } set { SetProperty(ref _readMore, value); } }

        private bool _isExpand;
        public bool IsExpand { get { return _isExpand; } set { SetProperty(ref _isExpand, value); } }
    }
}
