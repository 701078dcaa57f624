/*
 * Receives diagnostic events as name/value pairs through OnNext and compares each event name with
 * the ASP.NET Core hosting BeginRequest event. Any exception raised while handling an event is
 * swallowed, so it never reaches the publisher.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RenbeRa.Agent.Module.AspNetCore.DiagnosticListeners.ExceptionDiagnosticListener
{
    internal sealed class ExceptionHandlingObserver : global::Module.DiagnosticListeners.BaseDiagnosticListenerObserver, IExceptionObserver
    {
        public override void OnNext(KeyValuePair<string, object> value)
        {
            try
            {
                if (value.Key.Equals("Microsoft.AspNetCore.Hosting.BeginRequest"))
                {
                }
            }
            catch
            {
            }
        }
    }
}
