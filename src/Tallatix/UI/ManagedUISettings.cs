using System.Drawing;

namespace Tallatix.UI
{
  /// <summary>Measures of the Tallatix dialog layout, in pixels at 96 dpi.</summary>
  public enum LxMeasure
  {
    Margin_DefaultLeft,
    Margin_dialog_right
  }

  /// <summary>Colours of the Tallatix dialog layout.</summary>
  public enum LxColor
  {
    /// <summary>Background of a dialog's first level (the area around its content).</summary>
    Lx_DialogBackground_ebene1
  }

  /// <summary>The shared look of Tallatix views: margins and colours by name.</summary>
  public class ManagedUISettings
  {
    public int GetMeasure(LxMeasure measure)
    {
      switch (measure)
      {
        case LxMeasure.Margin_DefaultLeft:
          return 40;
        case LxMeasure.Margin_dialog_right:
          return 20;
        default:
          return 0;
      }
    }

    public Color GetColor(LxColor color)
    {
      switch (color)
      {
        case LxColor.Lx_DialogBackground_ebene1:
          return Color.FromArgb(242, 244, 247);
        default:
          return SystemColors.Control;
      }
    }
  }
}
