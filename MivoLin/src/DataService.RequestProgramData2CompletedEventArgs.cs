/*
 * Carries the outcome of an asynchronous call. Result first checks for an error or a cancellation,
 * then casts the first stored result to ProgramDataCollection.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[DebuggerStepThrough, DesignerCategory("code"), GeneratedCode("wsdl", "2.0.50727.42")]
public class RequestProgramData2CompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    public ProgramDataCollection Result
    {
        get
        {
            // Throws if the call failed or was cancelled, so the results array is never read in
            // those cases.
            this.RaiseExceptionIfNecessary();
            return (ProgramDataCollection)this.results[0];
        }
    }

    internal RequestProgramData2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}
