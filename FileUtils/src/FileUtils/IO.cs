/*
 * Wraps System.IO file and folder calls so callers get a simple failure result, or none, instead
 * of an exception on deletes and moves. Most paths go through a single-argument Path.Combine,
 * which returns the string as given. Delete and Move try once, retry with the raw path on any
 * exception, then give up quietly. DeleteExpire removes files in a folder based on a day
 * difference worked out by StringUtils.Calendar.DateDiff.
 */
using System;
using System.IO;

namespace FileUtils
{
    public class IO
    {
        public static void Delete(string file)
        {
            // Any exception from either attempt is swallowed, so callers can't tell whether the
            // file was removed.
            try
            {
                System.IO.File.Delete(System.IO.Path.Combine(file));
            }
            catch (Exception)
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch (Exception)
                {  
                }
            }
        }

        public static string[] Browse(string folder)
        {
            // Returns full paths of files directly inside the folder, without subfolders.
            return System.IO.Directory.GetFiles(System.IO.Path.Combine(folder));
            
        }
        public static void DeleteExpire(string folder, int diff)
        {
            foreach (string f in System.IO.Directory.GetFiles(System.IO.Path.Combine(folder)))
            {
                DateTime time = System.IO.File.GetCreationTime(f);
                // A file is deleted only when the "d" interval between now and its creation time
                // is greater than diff.
                if (StringUtils.Calendar.DateDiff("d", DateTime.Now, time) > diff)
                {
                    // Exceptions here are not caught, so one locked file stops the rest of the
                    // loop.
                    File.Delete(f);
                }
            }

        }

        public static bool Move(string file, string destination)
        {
            try
            {
                System.IO.File.Move(System.IO.Path.Combine(file), System.IO.Path.Combine(destination));
            }
            catch (Exception)
            {
                try
                {
                    System.IO.File.Move(file, destination);
                }
                catch (Exception)
                {
                    // Returns false only after both attempts throw.
                    return false;
                }
            }
            return true;
        }

        public static void CreateFolder(string path)
        {
            // The existence check means an existing folder is left as is.
            if (!System.IO.Directory.Exists(System.IO.Path.Combine(path)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(path));
            }      
        }

        public static bool Exists(string path)
        {
            // Uses File.Exists, so a path to a folder gives false.
            return System.IO.File.Exists(System.IO.Path.Combine(path));       
        }

        public static string Path(string path)
        {
            return System.IO.Path.Combine(path);
        }

    }
}
