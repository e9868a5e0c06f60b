// Stand-in for Telerik.Reporting.Cache.File.FileStorage: the report service's cache in files, one per key, under a
// folder (by default the temporary folder's Telerik Reporting folder).
using Telerik.Reporting.Services;

namespace Telerik.Reporting.Cache.File;

public class FileStorage : IStorage
{
    private readonly string _folder;

    public FileStorage() : this(Path.Combine(Path.GetTempPath(), "Telerik Reporting"))
    {
    }

    public FileStorage(string folder)
    {
        _folder = folder;
        Directory.CreateDirectory(_folder);
    }

    private string PathOf(string key) => Path.Combine(_folder, string.Concat(key.Split(Path.GetInvalidFileNameChars())));

    public void SetBytes(string key, byte[] value) => System.IO.File.WriteAllBytes(PathOf(key), value);

    public byte[] GetBytes(string key) => System.IO.File.Exists(PathOf(key)) ? System.IO.File.ReadAllBytes(PathOf(key)) : null;
}
