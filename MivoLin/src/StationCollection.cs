using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.42"), Serializable, XmlType(Namespace = "http://www.titantv.com/services/dataservice"), DebuggerStepThrough, DesignerCategory("code"), XmlRoot(Namespace = "http://www.titantv.com/services/dataservice", IsNullable = true)]
public class StationCollection : DataServicesReturn
{
    private int stationCountField;

    private StationRecord[] stationsField;

    public int StationCount
    {
        get
        {
            return this.stationCountField;
        }
        set
        {
            this.stationCountField = value;
        }
    }

    [XmlArrayItem("Station")]
    public StationRecord[] Stations
    {
        get
        {
            return this.stationsField;
        }
        set
        {
            this.stationsField = value;
        }
    }
}
