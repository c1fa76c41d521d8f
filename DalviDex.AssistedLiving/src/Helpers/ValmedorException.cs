/*
 * Exception carrying only a message, thrown by ValmedorSecurity when the key check fails.
 */
using System;
namespace DalviDex.AssistedLiving.Helpers
{
    public class ValmedorException : Exception
    {
        public ValmedorException(string message)
            : base(message)
        {
        }
    }
}
