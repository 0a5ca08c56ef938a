using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BIM.CyteTra
{
    public static class EnumeratorExtensions
    {
        /// <summary>
        /// Mirroring the behavior of the standard <tt>ToList</tt>
        /// extension method for <tt>IEnumerable&lt;T&gt;</tt>
        /// for the non-generic <tt>IEnumerator</tt>.
        /// </summary>
        public static List<T> ToList<T>( this IEnumerator src ) where T : class
        {
            // A null source gives null, not an empty list, so callers must check for null.
            if (null == src) { return null; }
            List<T> list = new List<T>();
            // The `as` cast does not skip items of another type: it adds null for them, so the
            // list length always equals the number of items enumerated.
            while (src.MoveNext()) { list.Add(src.Current as T); }
            return list;
        }

        /// <summary>
        /// Mirroring the behavior of the standard <tt>ToDictionary</tt>
        /// extension method for <tt>IEnumerable&lt;KeyValuePair&lt;T&gt;&gt;</tt> or
        /// <tt>IEnumerable&lt;T&gt;</tt> where <tt>T</tt> is of type <tt>KeyValuePair/&lt;TKey, TValue&gt;</tt>
        /// for <tt>ParameterMapIterator</tt>
        /// </summary>
        public static Dictionary<string, Parameter> ToDictionary(this ParameterMapIterator enumerator)
        {
            Dictionary<string, Parameter> dictionary = new Dictionary<string, Parameter>();
            while (enumerator.MoveNext())
            {
                // Add throws ArgumentException on a duplicate key, and a null iterator is not
                // guarded against.
                dictionary.Add(enumerator.Key, enumerator.Current as Parameter);
            }
            return dictionary;
        }

        /// <summary>
        /// Mirroring the behavior of the standard <tt>ToList</tt>
        /// extension method for <tt>IEnumerable&lt;T&gt;</tt>
        /// for <tt>IList&lt;T&gt;</tt>.
        /// </summary>
        public static List<T> ToList<T>( this IList<T> src )
        {
            if (null == src) { return null; }
            IEnumerator<T> enumerator = src.GetEnumerator();
            // Capacity is preset to Count so the list never has to grow while it is filled.
            List<T> list = new List<T>(src.Count);
            while (enumerator.MoveNext()) { list.Add(enumerator.Current); }
            return list;
        }
    }
}
