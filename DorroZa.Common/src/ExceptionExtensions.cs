using System;
using System.Runtime.ExceptionServices;

namespace DorroZa.Common
{
    public static class ExceptionExtensions
    {
        /// <summary>Rethrow an exception without affecting its original stack trace.</summary>
        public static void Rethrow(this Exception exception)
        {
            // Throws a null-argument error when exception is null.
            ExceptionDispatchInfo.Capture(exception).Throw();
        }


        /// <summary>Check if the exception is of type AggregateException, containing only a single internal exception.
        /// If this is the case, return that internal exception. Otherwise, return null.</summary>
        public static Exception UnpackSingleAggregated(this Exception exception)
        {
            var ae = exception as AggregateException;
            if (ae is null)
            {
                return null;
            }

            if (ae.InnerExceptions.Count != 1)
            {
                return null;
            }

            // Recurses through nested single-item aggregates, e.g. Aggregate(Aggregate(X)) gives
            // X.
            if (ae.InnerExceptions[0] is AggregateException)
            {
                return ae.InnerExceptions[0].UnpackSingleAggregated();
            }
            else
            {
                return ae.InnerExceptions[0];
            }
        }


        /// <summary>Check if the exception is of type AggregateException, containing only a single internal exception.
        /// If this is the case, return that internal exception. Otherwise, return the original exception.</summary>
        public static Exception UnpackSingleAggregatedOrSelf(this Exception exception)
        {
            return exception.UnpackSingleAggregated() ?? exception;
        }
    }
}
