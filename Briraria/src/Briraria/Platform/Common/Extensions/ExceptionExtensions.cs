/*
 * Tells whether an exception signals cancellation; TaskCanceledException derives from
 * OperationCanceledException, so one type test covers both.
 */
using System;
using System.Threading.Tasks;

namespace Briraria.Platform.Common.Extensions
{
    public static class ExceptionExtensions
    {
        public static bool IsCancelledException(this Exception ex)
        {
            return ex is TaskCanceledException || ex is OperationCanceledException;
        }
    }
}
