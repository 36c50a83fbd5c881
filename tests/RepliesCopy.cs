using System;
using System.IO;

/// <summary>
/// A copy of a folder of replies that a test may change, where the server's answer to a path changes
/// during the test (the stand-in keeps no state).
/// </summary>
sealed class RepliesCopy : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "replies-" + Guid.NewGuid());

    public RepliesCopy(string replies)
    {
        string from = Path.Combine(AppContext.BaseDirectory, "replies", replies);
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(Folder, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
    }

    /// <summary>Answers path (e.g. "api.json") with the reply file of another folder under replies/.</summary>
    public void Answer(string path, string reply)
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "replies", reply), Path.Combine(Folder, path), true);
    }

    /// <summary>Takes the reply away; returns its text.</summary>
    public string Remove(string reply)
    {
        string file = Path.Combine(Folder, reply);
        string text = File.ReadAllText(file);
        File.Delete(file);
        return text;
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }
}
