/*
 * Defines this library's exception type, with three constructors that pass an optional message and
 * inner exception to Exception.
 */
using System;

namespace CoreAudioApi
{
    public class CoreAudioException : Exception
    {
        public CoreAudioException()
        {
        }
        public CoreAudioException(string message)
            : base(message)
        {
        }
        public CoreAudioException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
