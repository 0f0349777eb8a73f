using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.42"), Serializable, DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.titantv.com/services/dataservice")]
public class ProgramData
{
    private string baseTimeField;

    private string providerIdField;

    private int stationCountField;

    private int scheduleCountField;

    private int programCountField;

    private StationRecord[] stationsField;

    private ProgramRecord[] programsField;

    private ScheduleRecord[] schedulesField;

    public string BaseTime
    {
        get
        {
            return this.baseTimeField;
        }
        set
        {
            this.baseTimeField = value;
        }
    }

    public string ProviderId
    {
        get
        {
            return this.providerIdField;
        }
        set
        {
            this.providerIdField = value;
        }
    }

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

    public int ScheduleCount
    {
        get
        {
            return this.scheduleCountField;
        }
        set
        {
            this.scheduleCountField = value;
        }
    }

    public int ProgramCount
    {
        get
        {
            return this.programCountField;
        }
        set
        {
            this.programCountField = value;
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

    [XmlArrayItem("Program")]
    public ProgramRecord[] Programs
    {
        get
        {
            return this.programsField;
        }
        set
        {
            this.programsField = value;
        }
    }

    [XmlArrayItem("Schedule")]
    public ScheduleRecord[] Schedules
    {
        get
        {
            return this.schedulesField;
        }
        set
        {
            this.schedulesField = value;
        }
    }
}
