/*
 * Shared envelope fields that every response type here inherits: success flag, error code, untyped
 * errors, message and response code. It derives from ObservableObject so subclasses can use
 * SetProperty.
 */
using Xamarin.CommunityToolkit.ObjectModel;
namespace Mint.Model
{
    public class ResponseBaseClass : ObservableObject
    {
        public bool success { get; set; }
        public int errorCode { get; set; }
        public object errors { get; set; }
        public string message { get; set; }
        public int responseCode { get; set; }
    }
}
