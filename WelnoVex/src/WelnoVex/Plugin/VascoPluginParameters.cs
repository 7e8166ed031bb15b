/*
 * Declares an empty parameter class with only a parameterless constructor.
 */
namespace WelnoVex.Plugin
{
    public class VascoPluginParameters
    {
        public VascoPluginParameters()
        {          
        }        
    }
}
