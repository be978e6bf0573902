namespace Tallatix.Common.UI.ViewHeader
{
  /// <summary>Where the header cuts a text that does not fit with "…".</summary>
  public enum EllipsisPositions
  {
    /// <summary>Texts are clipped.</summary>
    None = 0,

    /// <summary>The texts of the header and of its clickable buttons end in "…" when cut.</summary>
    Clicked = 1
  }
}
