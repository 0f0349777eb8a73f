namespace WinTVPublic
{
  /// <summary>
  /// Picture controls (Brightness, Contrast, Hue, Saturation) as percentages.
  /// </summary>
  public interface IProcAmpControl
  {
    string[] GetAvailableControls();
    int GetControlValue(string control);
    void SetControlDefaultValue(string control);
    void SetControlValue(string control, int percent);
  }
}
