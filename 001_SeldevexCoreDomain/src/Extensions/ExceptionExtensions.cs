/*
 * Yields the given exception and then each nested inner exception in turn, outermost first,
 * stopping once InnerException is null.
 */
using System;
using System.Collections.Generic;

namespace Seldevex.Core.Domain.Extensions
{
    public static class ExceptionExtensions
    {
        public static IEnumerable<Exception> GetInnerExceptions(this Exception ex)
        {
            // Because this is an iterator, the null check runs only when enumeration starts, not
            // when the method is called.
            if (ex == null)
                throw new ArgumentNullException("ex");

            Exception innerException = ex;
            do
            {
                yield return innerException;
                innerException = innerException.InnerException;
            }
            while (innerException != null);
        }
    }
}
