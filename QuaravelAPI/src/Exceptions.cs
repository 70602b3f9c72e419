/*
 * Two exception types that add nothing beyond a message passed on to Exception, so callers can
 * catch these conditions by type.
 */
using System;

namespace Quaravel.API
{
    public class FileExistsException : Exception
    {
        public FileExistsException(string message)
            : base(message)
        {
        }
    }

    public class QuotaExceededException : Exception
    {
        public QuotaExceededException(string message)
            : base(message)
        {
        }
    }
}
