using System.Text;

namespace Belbeno.Oik.Webadmin.Utils;

/// <summary>
/// Reads an INI file ("[section]" headers, "key=value" lines, ';' comments): the key/value pairs of a
/// section in file order. A missing file reads as empty.
/// </summary>
public sealed class IniManager : IDisposable
{
    private readonly Dictionary<string, List<KeyValuePair<string, string>>> _sections =
        new(StringComparer.OrdinalIgnoreCase);

    public IniManager(string path)
    {
        if (!File.Exists(path)) return;
        List<KeyValuePair<string, string>>? section = null;
        foreach (var raw in File.ReadAllLines(path, Encoding.UTF8))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith(';')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                var name = line[1..^1].Trim();
                if (!_sections.TryGetValue(name, out section))
                    _sections[name] = section = new List<KeyValuePair<string, string>>();
                continue;
            }
            var eq = line.IndexOf('=');
            if (section == null || eq <= 0) continue;
            section.Add(new KeyValuePair<string, string>(line[..eq].Trim(), line[(eq + 1)..].Trim()));
        }
    }

    /// <summary>The pairs of a section; none when it is absent.</summary>
    public IReadOnlyList<KeyValuePair<string, string>> GetPrivateSection(string section) =>
        _sections.TryGetValue(section, out var pairs) ? pairs : Array.Empty<KeyValuePair<string, string>>();

    public void Dispose()
    {
    }
}
