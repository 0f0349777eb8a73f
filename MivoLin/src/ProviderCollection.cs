using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.42"), DesignerCategory("code"), DebuggerStepThrough, Serializable, XmlRoot(Namespace = "http://www.titantv.com/services/dataservice", IsNullable = true), XmlType(Namespace = "http://www.titantv.com/services/dataservice")]
public class ProviderCollection : DataServicesReturn
{
    private ProviderInfo[] providerField;

    [XmlElement("Provider")]
    public ProviderInfo[] Provider
    {
        get
        {
            return this.providerField;
        }
        set
        {
            this.providerField = value;
        }
    }
}
