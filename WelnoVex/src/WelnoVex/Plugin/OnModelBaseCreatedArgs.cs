using System;


namespace WelnoVex.Plugin
{
    /// <summary>
    /// Event Args for OnModelBaseCreatedArgs
    /// </summary>
    public class OnModelBaseCreatedArgs : EventArgs
    {
        /// <summary>
        /// Default constructor for OnModelBaseCreatedArgs container
        /// </summary>
        public OnModelBaseCreatedArgs()
        {
        }

    }
}
