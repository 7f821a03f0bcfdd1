/*
 * Lock-guarded list created lazily on the first Add. GetAll hands over the entire list and leaves
 * the object empty, and Remove takes out the first item that matches a predicate. After disposal,
 * Add does nothing, GetAll returns null and Remove returns default.
 */
using System.Collections.Generic;

namespace LansaLin {
  sealed class MutexList<T> : DisposableClass {
    public delegate bool CompareFunc<U>(T lhs, U rhs);

    protected readonly object LOCK_OBJ = new object();

    /// <summary>
    /// Clears under the same lock as the other members, so disposal can't interleave with an Add or
    /// a GetAll.
    /// </summary>
    protected override void FreeRessources() {
      lock (LOCK_OBJ) {
        Utils.SafeClear(ref myList);
      }
    }

    // 登録
    public void   Add(T data)
    {
      lock (LOCK_OBJ) {
        if (IsDisposed)
          return;
        if (myList == null)   // ここでインスタンスを作る
          myList = new LinkedList<T>();
        myList.AddLast(data);
      }
    }
    // 全部取得
    public LinkedList<T>   GetAll()
    {
      lock (LOCK_OBJ) {
        if (IsDisposed)
          return null;
        // The caller becomes the owner of the returned list. Null means nothing was added since
        // the last call.
        LinkedList<T>   rv = myList;
        myList = null;
        return rv;
      }
    }
    // 条件を満たすアイテムを１つ削除して取得
    public T Remove<U>(CompareFunc<U> func, U arg)
    {
      lock (LOCK_OBJ) {
        if (IsDisposed)
          return default;
        if (myList == null)
          return default;
        foreach (T data in myList) {
          if (func(data, arg)) {
            // The method returns right after the removal, so the enumeration never continues over
            // the changed list.
            myList.Remove(data);
            return data;
          }
        }
        return default;
      }
    }

    private LinkedList<T> myList;   // nullable
  } // class MutexList
} // namespace LansaLin
