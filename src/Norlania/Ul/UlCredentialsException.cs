/*
 * Declares an Exception subclass whose two constructors forward a message, and optionally an inner
 * exception, to the base.
 */
using System;
using System.Security.Authentication;
using System.Text.Json;

namespace Norlania.Ul
{
    public class UlCredentialsException : Exception
    {
        public UlCredentialsException(string message) : base(message)
        {
        }

        /// <summary>
        /// The inner exception is kept as InnerException.
        /// </summary>
        public UlCredentialsException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
