/*
 * An exception that carries a numeric error code along with its message.
 */
using System;

namespace Lannetra.Components.ElsterUtilities
{
  public class ElsterException : Exception
  {
    public ElsterException(string message, int errorCode) : base(message)
    {
      ErrorCode = errorCode;
    }

    public int ErrorCode { get; }
  }
}
