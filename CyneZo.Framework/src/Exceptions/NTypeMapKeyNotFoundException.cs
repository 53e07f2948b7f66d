using System;
using System.Collections.Generic;

namespace CyneZo.Framework.Exceptions
{
    /// <summary>
    /// Raised when no implementation is mapped or found for a service type.
    /// </summary>
    public class NTypeMapKeyNotFoundException : KeyNotFoundException
    {
        public NTypeMapKeyNotFoundException(Type type)
            : base("No implementation is registered for " + type.FullName)
        {
        }
    }
}
