using System.Xml.Serialization;

namespace ZenreLia.Entities
{
    /// <summary>
    /// One input of a tuner in the server's status document: its type and status text as the server
    /// reports them, and the board source it maps to.
    /// </summary>
    public class Source
    {
        [XmlElement("Id")]
        public int? Id { get; set; }

        [XmlElement("DeviceSourceType")]
        public string DeviceSourceType { get; set; }

        [XmlElement("Type")]
        public string Type { get; set; }

        [XmlElement("Status")]
        public string Status { get; set; }
    }
}
