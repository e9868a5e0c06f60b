using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
    /// <summary>
    /// A macro of the element scripts: a call NAME(args) ending a script line is replaced by
    /// Content, each of Args in it replaced by the call's argument at its position.
    /// </summary>
    public class SchemeScriptMacro
    {
        public string Name { get; set; }

        public string Content { get; set; }

        public List<string> Args { get; set; } = new List<string>();
    }
}
