using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DesignerCategory("code"), DebuggerStepThrough]
public class RegisterUserZipCompletedEventArgs : AsyncCompletedEventArgs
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

    internal RegisterUserZipCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}
