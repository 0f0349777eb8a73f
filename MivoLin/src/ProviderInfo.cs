using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "2.0.50727.42"), Serializable, DebuggerStepThrough, DesignerCategory("code")]
[XmlType(Namespace = "http://www.titantv.com/services/dataservice")]
public class ProviderInfo
{
    private string providerIdField;

    private string serviceTypeField;

    private string descriptionField;

    private string cityField;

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

    public string ServiceType
    {
        get
        {
            return this.serviceTypeField;
        }
        set
        {
            this.serviceTypeField = value;
        }
    }

    public string Description
    {
        get
        {
            return this.descriptionField;
        }
        set
        {
            this.descriptionField = value;
        }
    }

    public string City
    {
        get
        {
            return this.cityField;
        }
        set
        {
            this.cityField = value;
        }
    }
}
