/*
 * Wraps an exception to mark it as logged, so the crash handlers skip it.
 */
using System;

namespace ProjectOne
{
    public class  DorrirelLoggedException: AggregateException
    {
        public DorrirelLoggedException(Exception e) : base("Exception Logged:",e)
        {
        }

    }
}
