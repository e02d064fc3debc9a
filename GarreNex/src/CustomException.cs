using System;

namespace GarreNex
{
    /// <summary>
    /// A failure of the kiosk's own logic, wrapping the exception that caused it.
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
