/*
 * Answers version queries by asking the Android package manager for this app's own package info on
 * every call, returning the version name as is and the integer version code as text.
 */
using Android.App;
using Android.Content.PM;
using CalsaVio.app.Interfaces;

namespace CalsaVio.app
{
    public class AppVersionAndBuild : IAppVersionAndBuild
    {
        public string GetVersionNumber()
        {
            var context = Application.Context;
            var versionName = context.PackageManager.GetPackageInfo (context.PackageName, 0).VersionName;
            return versionName;
        }

        public string GetBuildNumber()
        {
            var context = Application.Context;
            var versionCode = context.PackageManager.GetPackageInfo (context.PackageName, 0).VersionCode;
            return versionCode.ToString();
        }
    }
}
