using System.Drawing;
using System.Windows.Forms;

namespace Valvavel.Components.ElsterConfig.View
{
  /// <summary>A page of the configuration sheet: a title, a subtitle below it and the page's own controls.</summary>
  public class ElsterConfigPageBase : UserControl
  {
    protected Label labelTitle;
    protected Label labelSubtitle;

    public ElsterConfigPageBase()
    {
      labelTitle = new Label
      {
        Name = "labelTitle",
        AutoSize = true,
        Location = new Point(12, 12),
        Font = new Font(Font.FontFamily, 11F, FontStyle.Bold)
      };
      labelSubtitle = new Label
      {
        Name = "labelSubtitle",
        Location = new Point(12, 40),
        Size = new Size(560, 48)
      };
      Controls.Add(labelTitle);
      Controls.Add(labelSubtitle);
    }

    /// <summary>The folder of the HTML help given with /helppath.</summary>
    public static string HtmlPath { get; set; }

    /// <summary>The page's name in the sheet's page list.</summary>
    public string Title => labelTitle.Text;

    /// <summary>Checks the page's input; a page without rules is always valid.</summary>
    public new virtual bool Validate()
    {
      return true;
    }
  }
}
