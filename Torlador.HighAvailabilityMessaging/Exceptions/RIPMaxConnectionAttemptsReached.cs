/*
 * Exception type with no message; only the parameterless base constructor is exposed.
 */
using System;

namespace Torlador.HighAvailabilityMessaging.Exceptions
{
    public class RIPMaxConnectionAttemptsReached : Exception
    {
        public RIPMaxConnectionAttemptsReached()
            : base()
        {
            
        }
    }
}
