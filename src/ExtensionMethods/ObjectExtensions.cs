/*
 * Runs an action or function on the receiver only when it is non-null. On null, the action is
 * skipped and the function form returns default(TResult).
 */
using System;

namespace Lorvivo.XmlDataEntry.ExtensionMethods
{
  public static class ObjectExtensions
  {
    public static void SafeInvoke<TSource>(this TSource o, Action<TSource> fn) where TSource : class
    {
      if (o != null)
      {
        fn(o);
      }
    }

    public static TResult SafeInvoke<TSource, TResult>(this TSource o, Func<TSource, TResult> fn) where TSource : class
    {
      if (o != null)
      {
        return fn(o);
      }
      return default(TResult);
    }
  }
}
