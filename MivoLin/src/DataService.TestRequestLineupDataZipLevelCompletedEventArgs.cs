using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
public class TestRequestLineupDataZipLevelCompletedEventArgs : AsyncCompletedEventArgs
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

    internal TestRequestLineupDataZipLevelCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}
