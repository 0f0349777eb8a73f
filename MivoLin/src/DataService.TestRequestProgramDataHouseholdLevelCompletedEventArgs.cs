/*
 * Carries the outcome of an asynchronous call. The base class keeps the error, the cancel flag and
 * the caller state, and Result casts the first stored result to ProgramDataCollection.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

[DesignerCategory("code"), DebuggerStepThrough, GeneratedCode("wsdl", "2.0.50727.42")]
public class TestRequestProgramDataHouseholdLevelCompletedEventArgs : AsyncCompletedEventArgs
{
    private object[] results;

    public ProgramDataCollection Result
    {
        get
        {
            // Throws if the call failed or was cancelled, so the cast below only runs after a
            // completed call.
            this.RaiseExceptionIfNecessary();
            return (ProgramDataCollection)this.results[0];
        }
    }

    internal TestRequestProgramDataHouseholdLevelCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
    {
        this.results = results;
    }
}
