/*
 * Splits two sequences into the items found in both, only in the left and only in the right, as
 * hash sets, so duplicates within a sequence collapse.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace LansaLin {
  class DiffEnumerableStruct<T>
  {
    public readonly HashSet<T>   Both;
    public readonly HashSet<T>   OnlyLeft;
    public readonly HashSet<T>   OnlyRight;
    public DiffEnumerableStruct(IEnumerable<T> lhs, IEnumerable<T> rhs)
    {
      Both = new HashSet<T>();
      OnlyLeft = new HashSet<T>();
      OnlyRight = new HashSet<T>();
      foreach (T item in lhs) {
        // On an IEnumerable, Contains is the LINQ search, so this loop may scan rhs once for each
        // item of lhs.
        if (rhs.Contains(item))
          Both.Add(item);
        else
          OnlyLeft.Add(item);
      }
      foreach (T item in rhs) {
        if (lhs.Contains(item))
          D.Assert(Both.Contains(item));
        else
          OnlyRight.Add(item);
      }
    }
  } // class DiffEnumerableStruct
} // namespace LansaLin
