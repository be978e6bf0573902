using System;

namespace Tallatix.Common.UI.ViewHeader
{
  /// <summary>Tells which part of the header was clicked: "Close", "Custom", "TimeMode", "Month" or "Year".</summary>
  public class ViewHeaderEventArgs : EventArgs
  {
    public ViewHeaderEventArgs(string element)
    {
      Element = element;
    }

    public string Element { get; }
  }
}
