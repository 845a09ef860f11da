// Stands in for the Mono.Android members the app calls: app context, package info, assets, settings, storage, Java.IO.File.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Android.App
{
    public class Application
    {
        public static Content.Context Context { get; } = new Content.Context();
    }
}

namespace Android.Content
{
    public class Context
    {
        public string PackageName => PM.PackageManager.Manifest.Attribute("package")?.Value;
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Res.AssetManager Assets { get; } = new Res.AssetManager();
    }

    public class ContentResolver { }
}

namespace Android.Content.Res
{
    public class AssetManager
    {
        // The start project ships its Assets/ folder next to its program.
        public Stream Open(string fileName) =>
            File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static XElement manifest;

        // AndroidManifest.xml of the installed app (copied next to the start's program).
        internal static XElement Manifest => manifest ??=
            XElement.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // An unknown package name throws InvalidOperationException in this stub, unlike
            // Android, which throws PackageManager.NameNotFoundException; the flags argument is
            // ignored.
            if (packageName != Manifest.Attribute("package")?.Value)
                throw new InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo
            {
                VersionName = Manifest.Attribute(AndroidNs + "versionName")?.Value,
                VersionCode = int.TryParse(Manifest.Attribute(AndroidNs + "versionCode")?.Value, out var code) ? code : 0,
            };
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Content.ContentResolver resolver, string name)
            {
                // Only android_id gives a value here and the resolver is ignored; Android's
                // Settings.Secure also returns the other settings it stores.
                if (name != AndroidId) return null;
                // 64-bit id, stable for this phone: derived from the machine id.
                string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : System.Environment.MachineName;
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("android_id:" + seed));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }
    }
}

namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDcim = "DCIM";

        // The phone's shared storage: $CALSAVIO_PHONE_STORAGE, else <temp>/calsavio-phone.
        public static string StorageRoot =>
            System.Environment.GetEnvironmentVariable("CALSAVIO_PHONE_STORAGE") is { Length: > 0 } root
                ? root : Path.Combine(Path.GetTempPath(), "calsavio-phone");

        // <storage>/data/<package>/files, the app's private folder (created).
        internal static string AppFilesDir()
        {
            string package = File.Exists(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")) ? App.Application.Context.PackageName : "app";
            return Directory.CreateDirectory(Path.Combine(StorageRoot, "data", package, "files")).FullName;
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            string dir = Path.Combine(StorageRoot, type);
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}
