/*
 * A content view whose own IsVisible tracks the bindable IsVisibleView property, which defaults to
 * true and binds two-way.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mint.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingIndicator : ContentView
    {
        /// <summary>
        /// Bindable property for if progress bar is currently visible.
        /// </summary>
        public static readonly BindableProperty IsVisibleViewProperty = BindableProperty.Create("IsVisibleView", typeof(bool), typeof(LoadingIndicator), true, Xamarin.Forms.BindingMode.TwoWay, null, (bindable, oldValue, newValue) => { (bindable as LoadingIndicator).IsVisible = (bool)newValue; });

        /// <summary>
        /// Determines if contents are visible.
        /// </summary>
        public bool IsVisibleView
        {
            get { return (bool)GetValue(IsVisibleViewProperty); }
            set { SetValue(IsVisibleViewProperty, value); }
        }

        public LoadingIndicator()
        {
            InitializeComponent();

            // The property-changed callback does not fire for the default value, so the initial
            // state is copied once here.
            this.IsVisible = IsVisibleView;
        }
    }
}
