using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
public class RequestLineupDataCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    public StationCollection Result
    {
        get
        {
            this.RaiseExceptionIfNecessary();
            return (StationCollection)this.results[0];
        }
    }

    internal RequestLineupDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}
