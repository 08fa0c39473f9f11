// Stand-in for the framework's service channel and key helpers that the adapter imports.
using System;

namespace Epicor.ServiceModel.Channels {
  public abstract class ImplBase<TContract> {
    public static readonly string UriPath = typeof(TContract).FullName.Replace('.', '/');
  }
}

namespace Epicor.Utilities {
  public static class StringExtensions {
    /// <summary>
    /// Compares as keys do: case and trailing blanks are ignored; 0 when equal.
    /// </summary>
    public static int KeyCompare(this string key, string other) {
      return string.Compare(key?.TrimEnd(), other?.TrimEnd(), StringComparison.OrdinalIgnoreCase);
    }
  }
}
