using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.42"), Serializable, DesignerCategory("code"), DebuggerStepThrough]
[XmlType(Namespace = "http://www.titantv.com/services/dataservice")]
public class ScheduleRecord
{
    private string program_idField;

    private int station_idField;

    private int start_timeField;

    private int end_timeField;

    private string repeatField;

    private string hdField;

    private string stereoField;

    private string ccField;

    private string tv_ratingField;

    private string fv_ratingField;

    private string other_ratingField;

    public string program_id
    {
        get
        {
            return this.program_idField;
        }
        set
        {
            this.program_idField = value;
        }
    }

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

    public int start_time
    {
        get
        {
            return this.start_timeField;
        }
        set
        {
            this.start_timeField = value;
        }
    }

    public int end_time
    {
        get
        {
            return this.end_timeField;
        }
        set
        {
            this.end_timeField = value;
        }
    }

    public string repeat
    {
        get
        {
            return this.repeatField;
        }
        set
        {
            this.repeatField = value;
        }
    }

    public string hd
    {
        get
        {
            return this.hdField;
        }
        set
        {
            this.hdField = value;
        }
    }

    public string stereo
    {
        get
        {
            return this.stereoField;
        }
        set
        {
            this.stereoField = value;
        }
    }

    public string cc
    {
        get
        {
            return this.ccField;
        }
        set
        {
            this.ccField = value;
        }
    }

    public string tv_rating
    {
        get
        {
            return this.tv_ratingField;
        }
        set
        {
            this.tv_ratingField = value;
        }
    }

    public string fv_rating
    {
        get
        {
            return this.fv_ratingField;
        }
        set
        {
            this.fv_ratingField = value;
        }
    }

    public string other_rating
    {
        get
        {
            return this.other_ratingField;
        }
        set
        {
            this.other_ratingField = value;
        }
    }
}
