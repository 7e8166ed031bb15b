/*
 * Ribbon command whose Execute does nothing; enablement follows the base document check.
 */
namespace RalraRa.Commands
{
    public class PluginMenu : BaseCommand
    {
        public PluginMenu()
        {
        }

        public override void Execute(object parameter)
        {
        }
    }
}
