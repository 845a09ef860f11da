/*
 * Works inside a fresh folder under the temp path, named with a new GUID so separate runs never
 * share it, and deletes that folder recursively at the end.
 */
using System;
using System.IO;
using FileUtils;

// Calls each public member of FileUtils on a temporary folder and prints what it gave.
class Program
{
    static void Main()
    {
        string root = Path.Combine(Path.GetTempPath(), "fileutils-example-" + Guid.NewGuid().ToString("N"));
        IO.CreateFolder(root);
        Console.WriteLine("CreateFolder: " + root + " exists=" + Directory.Exists(root));

        string file = Path.Combine(root, "nota.txt");
        File.WriteAllText(file, "CalsaVio");
        // The file was written just before, so the name asked for is already taken when Rename is
        // called.
        string renamed = NoOverWrite.Rename(file);
        Console.WriteLine("NoOverWrite.Rename(nota.txt, which exists): " + Path.GetFileName(renamed));

        string sub = Path.Combine(root, "arquivo");
        IO.CreateFolder(sub);
        string moved = Path.Combine(sub, Path.GetFileName(renamed));
        // The source passed is the original file path, and the target uses the name that Rename
        // returned.
        Console.WriteLine("Move: " + IO.Move(file, moved) + " -> " + moved);
        Console.WriteLine("Exists(old): " + IO.Exists(file) + ", Exists(new): " + IO.Exists(moved));

        string old = Path.Combine(sub, "antigo.txt");
        File.WriteAllText(old, "velho");
        // The creation time is moved 40 days back, past the 30-day limit given to DeleteExpire
        // below.
        File.SetCreationTime(old, DateTime.Now.AddDays(-40));
        Console.WriteLine("Browse: " + string.Join(", ", Array.ConvertAll(IO.Browse(sub), Path.GetFileName)));
        IO.DeleteExpire(sub, 30);
        Console.WriteLine("DeleteExpire(30 days), Browse: " + string.Join(", ", Array.ConvertAll(IO.Browse(sub), Path.GetFileName)));

        IO.Delete(moved);
        Console.WriteLine("Delete, Exists: " + IO.Exists(moved));
        Console.WriteLine("Path: " + IO.Path(sub));
        // This path is only passed as a string; nothing is created at that location.
        Console.WriteLine("FileName(C:\\CalsaVio\\fotos\\foto1.jpg): " + NoOverWrite.FileName("C:\\CalsaVio\\fotos\\foto1.jpg"));
        Directory.Delete(root, true);
    }
}
