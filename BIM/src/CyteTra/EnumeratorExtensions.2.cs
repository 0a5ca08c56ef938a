/*
 * Static extension methods copy a Revit or standard enumeration into a new List or Dictionary,
 * reading each enumerator from its current position to its end.
 */
using Autodesk.Revit.DB;
using System.Collections;
using System.Collections.Generic;

namespace BIM.CyteTra
{
  public static class EnumeratorExtensions
  {
    public static List<T> ToList<T>(this IEnumerator src) where T : class
    {
      if (src == null)
      {
        return null;
      }

      var list = new List<T>();
      while (src.MoveNext())
      {
        // Items not of type T are stored as null rather than skipped.
        list.Add(src.Current as T);
      }

      return list;
    }

    public static Dictionary<string, Parameter> ToDictionary(this ParameterMapIterator enumerator)
    {
      var dict = new Dictionary<string, Parameter>();
      while (enumerator.MoveNext())
      {
        // Add throws if a key repeats, and a Current that is not a Parameter is stored as null.
        dict.Add(enumerator.Key, enumerator.Current as Parameter);
      }

      return dict;
    }

    public static List<T> ToList<T>(this IList<T> src)
    {
      if (src == null)
      {
        return null;
      }

      var enumerator = src.GetEnumerator();
      var list = new List<T>(src.Count);
      while (enumerator.MoveNext())
      {
        list.Add(enumerator.Current);
      }

      return list;
    }

  }
}
