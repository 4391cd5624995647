// Stand-in for the host's NetStg property storage: named text properties in nested contexts, kept in a plain text file.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NetStgInterfaces;

namespace NetStgInterfaces
{
    public interface IContext { void EnterContext(string name); }

    public interface IFileStorage
    {
        void OpenFile(string path);
        IContext CreateContext();
        void CloseFile();
        void SaveFile(string path);
    }

    public interface IStorage
    {
        void LoadProperty(IContext ctx, string name, out object value);
        void SaveProperty(IContext ctx, string name, object value);
    }
}

namespace NetStgManaged
{
    public class StrorageFactory
    {
        public IFileStorage CreateFileStorage() { return new FileStorage(); }
    }

    class Context : IContext
    {
        public string Path = "";
        public void EnterContext(string name) { Path = Path.Length == 0 ? name : Path + "/" + name; }
    }

    /// <summary>File: a "[context/path]" line opens a context, each "name=value" line under it is a property.</summary>
    class FileStorage : IFileStorage, IStorage
    {
        readonly Dictionary<string, Dictionary<string, string>> _contexts = new Dictionary<string, Dictionary<string, string>>();

        public void OpenFile(string path)
        {
            _contexts.Clear();
            Dictionary<string, string> props = null;
            foreach (var line in File.ReadAllLines(path))
            {
                if (line.Length == 0) continue;
                if (line[0] == '[' && line[line.Length - 1] == ']')
                    _contexts[line.Substring(1, line.Length - 2)] = props = new Dictionary<string, string>();
                else
                {
                    int eq = line.IndexOf('=');
                    if (props == null || eq < 1) throw new InvalidDataException("Not a storage file: " + path);
                    props[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
        }

        public IContext CreateContext() { return new Context(); }

        public void CloseFile() { _contexts.Clear(); }

        public void SaveFile(string path)
        {
            var lines = new List<string>();
            foreach (var c in _contexts)
            {
                lines.Add("[" + c.Key + "]");
                foreach (var p in c.Value) lines.Add(p.Key + "=" + p.Value);
            }
            File.WriteAllLines(path, lines);
        }

        public void LoadProperty(IContext ctx, string name, out object value)
        {
            Dictionary<string, string> props;
            string text = null;
            if (_contexts.TryGetValue(((Context)ctx).Path, out props)) props.TryGetValue(name, out text);
            value = text;
        }

        public void SaveProperty(IContext ctx, string name, object value)
        {
            var path = ((Context)ctx).Path;
            if (!_contexts.ContainsKey(path)) _contexts[path] = new Dictionary<string, string>();
            _contexts[path][name] = System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
