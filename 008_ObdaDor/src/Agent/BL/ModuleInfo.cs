/*
 * Holds a basic module together with its version as an immutable pair: both are set once in the
 * constructor and exposed through read-only properties alongside the readonly fields.
 */
using System;
using ObdaDor.Agent.Module.Basic;

namespace ObdaDor.Agent.BL
{
    internal class ModuleInfo
    {
        internal readonly IBasicModule basicModule;
        internal readonly Version version;

        public Version ModuleVersion
        {
            get
            {
                return version;
            }
        }

        public IBasicModule BasicModule
        {
            get
            {
                return basicModule;
            }
        }

        internal ModuleInfo(IBasicModule basicModule, Version version)
        {
            this.version = version;
            this.basicModule = basicModule;
        }
    }
}
