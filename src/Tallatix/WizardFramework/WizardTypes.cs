using System.ComponentModel;
using System.Windows.Forms;

namespace Tallatix.WizardFramework
{
  /// <summary>The standard buttons of a wizard form's button row.</summary>
  public enum Buttons
  {
    OK,
    Cancel
  }

  /// <summary>How a wizard form presents its pages; Sheet shows a page list beside the page area.</summary>
  public enum Mode
  {
    Sheet
  }

  /// <summary>Raised before the active page changes; Cancel keeps the current page.</summary>
  public class WizardCancelEventArgs : CancelEventArgs
  {
  }

  public delegate void WizardCancelEventHandler(object sender, WizardCancelEventArgs e);

  /// <summary>A page of a wizard form with the title shown in its page list.</summary>
  public class WizardItem
  {
    internal WizardItem(string title, Control page)
    {
      Title = title;
      Page = page;
    }

    public string Title { get; }

    public Control Page { get; }
  }
}
