/*
 * Carries the outcome of an asynchronous call. Result first checks for an error or a cancellation,
 * then casts the first stored result to ProviderCollection.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[DebuggerStepThrough, GeneratedCode("wsdl", "2.0.50727.42"), DesignerCategory("code")]
public class TestRegisterUserZipCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    public ProviderCollection Result
    {
        get
        {
            // Throws if the call failed or was cancelled, so the results array is never read in
            // those cases.
            this.RaiseExceptionIfNecessary();
            return (ProviderCollection)this.results[0];
        }
    }

    internal TestRegisterUserZipCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}
