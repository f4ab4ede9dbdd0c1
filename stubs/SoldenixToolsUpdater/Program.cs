// Stand-in for the maker's updater (SoldenixToolsUpdater.exe), which can't be had. The real one
// updates the installed tools; this one finds nothing to update and exits, so UpdateCheckerWindow
// goes on to MainWindow.
namespace Soldenix.Tools.Updater
{
    static class Program
    {
        static int Main()
        {
            return 0;
        }
    }
}
