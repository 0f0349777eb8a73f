namespace WinTVPublic
{
  /// <summary>
  /// How the video fills the window: Auto keeps the stream's aspect ratio, Fill stretches it.
  /// </summary>
  public enum AspectRatioMode
  {
    Auto,
    Fill
  }
}
