/*
 * Exception type for a missing configuration key; it adds nothing beyond the base Exception
 * constructors.
 */
using System;

namespace Torlador.HighAvailabilityMessaging.Exceptions
{
    public class ConfigKeyNotFound : Exception
    {
        public ConfigKeyNotFound()
            : base()
        {
            
        }

        public ConfigKeyNotFound(string message)
            : base(message)
        {
            
        }
    }
}
