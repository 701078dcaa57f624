using System;
using System.Collections.Generic;

namespace RenbeRa.Agent.Module.AspNetCore.DiagnosticListeners
{
    /// <summary>
    /// Marks the observers of the "Microsoft.AspNetCore" listener that watch for request errors.
    /// </summary>
    public interface IExceptionObserver : IObserver<KeyValuePair<string, object>>
    {
    }
}
