/*
 * Declares platform calls returning the app's version and build numbers.
 */
namespace CalsaVio.app.Interfaces
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();

        string GetBuildNumber();
    }
}
