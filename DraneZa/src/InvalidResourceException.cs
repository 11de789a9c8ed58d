/*
 * Exception that ResManager throws when a resource lookup yields null; the constructors pass the
 * message and inner exception on to Exception.
 */
using System;

namespace DraneZa
{
    public class InvalidResourceException : Exception
    {
        public InvalidResourceException()
        {
        }

        public InvalidResourceException(string message)
            : base(message)
        {
        }

        public InvalidResourceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

}
