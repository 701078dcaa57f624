using System;
using System.Collections.Generic;

namespace Module.DiagnosticListeners.OutboundDiagnosticListener
{
    /// <summary>
    /// Marks the observers of HttpClient's "HttpHandlerDiagnosticListener".
    /// </summary>
    public interface IOutboundHttpObserver : IObserver<KeyValuePair<string, object>>
    {
    }
}
