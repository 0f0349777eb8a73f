using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
public class TestRegisterUserHouseholdCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    public ProviderCollection Result
    {
        get
        {
            this.RaiseExceptionIfNecessary();
            return (ProviderCollection)results[0];
        }
    }

    internal TestRegisterUserHouseholdCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}
