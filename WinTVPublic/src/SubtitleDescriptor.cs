namespace WinTVPublic
{
  /// <summary>
  /// Pairs a display name for a subtitle stream with the XML that identifies it: a Subtitle
  /// element holding Description, Type (None, DVBSubtitle, ClosedCaptions) and, for DVB, the PID.
  /// </summary>
  public class SubtitleDescriptor
  {
    string description;
    string xml;

    public SubtitleDescriptor(string description, string xml)
    {
      this.description = description;
      this.xml = xml;
    }

    public string Description
    {
      get { return description; }
      set { description = value;}
    }

    public string Xml
    {
      get { return xml;}
      set {xml = value;}
    }
  }
}
