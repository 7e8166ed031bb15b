/*
 * Defines two exceptions: CalculationException wraps an inner exception and carries a settable
 * Handled flag, and PluginLicenseException just passes an optional message through.
 */
using System;

namespace WelnoVex
{
    public class CalculationException : System.Exception
    {
        /// <summary>
        /// The message is a fixed prefix, a newline, then the inner message; the inner exception
        /// stays as InnerException.
        /// </summary>
        public CalculationException(Exception exception) : base("Calculation Exception! \n" + exception.Message, exception)
        {
        }

        public bool Handled { get; set; }
    }
}

namespace WelnoVex.Plugin
{
    public class PluginLicenseException : Exception
    {
        public PluginLicenseException()
        {
        }

        public PluginLicenseException(string message) : base(message)
        {
        }
    }
}
