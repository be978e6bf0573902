namespace Lannetra.Components.GenerableTaskDialog.Controls
{
  /// <summary>A custom button or radio button: its id and its text.</summary>
  public class NativeDialogButton
  {
    public NativeDialogButton(int buttonId, string buttonText)
    {
      ButtonId = buttonId;
      ButtonText = buttonText;
    }

    public int ButtonId { get; }
    public string ButtonText { get; }
  }
}
