using System.Windows.Forms;

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// A text box that takes only digits (and spaces when AllowSpace is set) from the keyboard.
  /// </summary>
  public class NumericTextBox : TextBox
  {
    public bool AllowSpace { get; set; }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      base.OnKeyPress(e);
      if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !(AllowSpace && e.KeyChar == ' '))
        e.Handled = true;
    }
  }
}
