// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager. On a phone UpdateIdValues copies
// the app's resource ids into the resource classes of the libraries it references; the resource
// parts here are the app's own and reference no library, so there is nothing to copy.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
