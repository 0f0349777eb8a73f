using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
public class RequestProvidersZipCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    public ProviderCollection Result
    {
        get
        {
            this.RaiseExceptionIfNecessary();
            return (ProviderCollection)this.results[0];
        }
    }

    internal RequestProvidersZipCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}
