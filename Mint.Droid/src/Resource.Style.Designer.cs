#pragma warning disable 1591

namespace Mint.Droid {
	
	
	/// <summary>Resource designer class</summary>
	public partial class Resource {
		
		/// <summary>Fields containing style resource IDs</summary>
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
