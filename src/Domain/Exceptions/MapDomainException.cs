/*
 * Domain exception; its only constructor takes a message and an inner exception.
 */
using System;

namespace Ixdalin.Map.Domain.Exceptions
{
    public class MapDomainException : Exception
    {
        public MapDomainException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
