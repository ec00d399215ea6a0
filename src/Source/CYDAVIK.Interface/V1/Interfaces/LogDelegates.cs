/*
 * Delegate types for plugging in formatted-message and exception logging callbacks.
 */
using System;
namespace CYDAVIK.CacheServices.V1.Interfaces
{
    public delegate void LogDelegate(string format, params object[] args);

    public delegate void LogExceptionDelegate(Exception exception);
}
