/*
 * Delegate for handlers called with a sender and an OnModelBaseCreatedArgs instance.
 */
using WelnoVex.Models;

namespace WelnoVex.Plugin
{
    public delegate void OnModelBaseCreated(object sender, OnModelBaseCreatedArgs args);

}
