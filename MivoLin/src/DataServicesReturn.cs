using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.42"), Serializable, DebuggerStepThrough, DesignerCategory("code")]
[XmlInclude(typeof(StationCollection))]
[XmlInclude(typeof(ProgramDataCollection))]
[XmlInclude(typeof(ProviderCollection))]
[XmlType(Namespace = "http://www.titantv.com/services/dataservice")]
public class DataServicesReturn
{
    private int errorCodeField;

    private string errorDescriptionField;

    public int ErrorCode
    {
        get
        {
            return this.errorCodeField;
        }
        set
        {
            this.errorCodeField = value;
        }
    }

    public string ErrorDescription
    {
        get
        {
            return this.errorDescriptionField;
        }
        set
        {
            this.errorDescriptionField = value;
        }
    }
}
