using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace dradetra.Util.ExtensionMethods
{
    public static class Extensions
    {
        /// <summary>
        /// A null becomes default(T); anything else is cast.
        /// </summary>
        public static T CastTo<T>(this object value) => value == null ? default(T) : (T)value;

        /// <summary>
        /// "True"/"False" in any case, or a bool; anything else is false.
        /// </summary>
        public static bool ParseToBoolean(this object value) => bool.TryParse(value?.ToString(), out var result) && result;

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new ObservableCollection<T>(items);
    }
}
