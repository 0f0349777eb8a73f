using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.42"), Serializable, DebuggerStepThrough, DesignerCategory("code")]
[XmlRoot(Namespace = "http://www.titantv.com/services/dataservice", IsNullable = true)]
[XmlType(Namespace = "http://www.titantv.com/services/dataservice")]
public class ProgramDataCollection : DataServicesReturn
{
    private ProgramData[] programDataField;

    [XmlElement("ProgramData")]
    public ProgramData[] ProgramData
    {
        get
        {
            return this.programDataField;
        }
        set
        {
            this.programDataField = value;
        }
    }
}
