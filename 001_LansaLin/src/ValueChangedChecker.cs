/*
 * Remembers the last value it was given. IsNewValue reports true on the first call and whenever
 * the argument differs from the remembered value, storing the argument in either case. Equality
 * comes from the delegate supplied by the subclass, or from EqualityComparer<T>.Default when that
 * delegate is null.
 */
using System.Collections.Generic;

namespace LansaLin {
  abstract class ValueChangedChecker<T> {
    protected ValueChangedChecker(DelegateObjEquals eq)
    {
      this.myEquals = eq;
      this.myValue = default;
      this.myFirstTime = true;
    }

    public bool   IsNewValue(T arg)
    {
      bool  equal;
      if (this.myEquals == null)
        equal = EqualityComparer<T>.Default.Equals(myValue, arg);
      else
        equal = myEquals(myValue, arg);
      // Example with IntChangedChecker: calls with 0, 0 and 5 return true, false and true. The
      // first 0 counts as new even though it equals the default.
      if (myFirstTime || !equal) {
        myValue = arg;
        myFirstTime = false;
        return true;
      }
      return false;
    }

    protected delegate bool   DelegateObjEquals(T lhs, T rhs);
    private DelegateObjEquals   myEquals;
    private T     myValue;
    private bool    myFirstTime;
  }

  class StringChangedChecker : ValueChangedChecker<string>
  {
    /// <summary>
    /// Compares through StringLib.StrEquals instead of the default string equality.
    /// </summary>
    public StringChangedChecker() : base(ObjEquals) { }

    static bool   ObjEquals(string lhs, string rhs)
    {
      return StringLib.StrEquals(lhs, rhs);
    }
  } // class StringChangedChecker

  class IntChangedChecker : ValueChangedChecker<int>
  {
    /// <summary>
    /// Passing null makes the base class use EqualityComparer&lt;int&gt;.Default.
    /// </summary>
    public IntChangedChecker() : base(null) { }
  } // class IntChangedChecker
} // namespace LansaLin
