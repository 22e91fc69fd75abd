using System;

namespace FirebirdSql.Data.FirebirdClient
{
  /// <summary>
  /// Emulates System.Func delegate
  /// </summary>
  /// <typeparam name="T">Return type of the delegate</typeparam>
  /// <returns>A delegate that returns an object of type T</returns>
  public delegate T Func<T>();
}
