namespace WinTVPublic
{
  /// <summary>
  /// Where an analog tuner's signal comes from: an antenna or a cable.
  /// </summary>
  public enum AnalogTuningType
  {
    Antenna,
    Cable
  }
}
