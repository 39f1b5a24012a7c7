using System.Text.RegularExpressions;
using Mint.Services;
using Xamarin.CommunityToolkit.ObjectModel;

namespace Mint.ViewModel
{
    /// <summary>
    /// Base of every view model: the busy flag the pages' loading indicator binds, and the service
    /// caller the view models post through.
    /// </summary>
    public class BaseViewModel : ObservableObject
    {
        private bool _isBusy;
        public bool IsBusy { get { return _isBusy; } set { SetProperty(ref _isBusy, value); } }

        public IServiceCaller ServiceCaller { get; } = new Services.ServiceCaller();

        public bool ValidateEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
