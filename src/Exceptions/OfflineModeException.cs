/*
 * Plain Exception subclass with only a parameterless constructor; it adds no data.
 */
using System;

namespace SpExec.WebDrive.Client.Exceptions
{
    public class OfflineModeException : Exception
    {
        public OfflineModeException()
        {
        }

    }
}
