// A temporary folder per test class, where tests write their small results files ('|' stands for a tab).
using System;
using System.IO;

public abstract class TempFiles : IDisposable
{
    protected readonly string _dir = Directory.CreateTempSubdirectory("orv").FullName;

    public virtual void Dispose() => Directory.Delete(_dir, true);

    protected string Write(string name, string text)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, text.Replace('|', '\t'));
        return path;
    }
}
