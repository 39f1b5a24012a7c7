// Stand-in for Xamarin.CommunityToolkit.ObjectModel (the package is not served): the three types
// Mint uses, each a subclass that hands on to the served Refractored.MvvmHelpers.
using System.Collections.Generic;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public class ObservableObject : MvvmHelpers.ObservableObject
    {
    }

    public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
    {
    }

    public class Grouping<TKey, TItem> : MvvmHelpers.Grouping<TKey, TItem>
    {
        public Grouping(TKey key, IEnumerable<TItem> items) : base(key, items)
        {
        }
    }
}
