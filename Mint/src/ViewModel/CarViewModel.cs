/*
 * An empty view model that adds nothing to BaseViewModel.
 */
using Mint.Model;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Mint.ViewModel
{
    public class CarViewModel : BaseViewModel
    {
        public CarViewModel()
        {
        }
    }
}
