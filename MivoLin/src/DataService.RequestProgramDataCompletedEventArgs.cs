using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[GeneratedCode("wsdl", "2.0.50727.42"), DebuggerStepThrough, DesignerCategory("code")]
public class RequestProgramDataCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    public ProgramDataCollection Result
    {
        get
        {
            this.RaiseExceptionIfNecessary();
            return (ProgramDataCollection)this.results[0];
        }
    }

    internal RequestProgramDataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}
