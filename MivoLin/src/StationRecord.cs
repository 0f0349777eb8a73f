using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.42"), Serializable, DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.titantv.com/services/dataservice")]
public class StationRecord
{
    private int station_idField;

    private string call_signField;

    private int rf_channelField;

    private string networkField;

    private string psip_majorField;

    private string psip_minorField;

    public int station_id
    {
        get
        {
            return this.station_idField;
        }
        set
        {
            this.station_idField = value;
        }
    }

    public string call_sign
    {
        get
        {
            return this.call_signField;
        }
        set
        {
            this.call_signField = value;
        }
    }

    public int rf_channel
    {
        get
        {
            return this.rf_channelField;
        }
        set
        {
            this.rf_channelField = value;
        }
    }

    public string network
    {
        get
        {
            return this.networkField;
        }
        set
        {
            this.networkField = value;
        }
    }

    public string psip_major
    {
        get
        {
            return this.psip_majorField;
        }
        set
        {
            this.psip_majorField = value;
        }
    }

    public string psip_minor
    {
        get
        {
            return this.psip_minorField;
        }
        set
        {
            this.psip_minorField = value;
        }
    }
}
