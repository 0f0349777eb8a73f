/*
 * Pairs an audio stream's display description with an XML string that identifies the stream;
 * PlaybackServices creates these and parses the XML back in SelectAudio.
 */
namespace WinTVPublic
{
  public class AudioDescriptor
  {
    string description;
    string xml;

    public AudioDescriptor(string description, string xml)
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
