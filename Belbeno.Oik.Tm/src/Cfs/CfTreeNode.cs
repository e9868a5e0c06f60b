using System.Collections.Generic;

namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Узел дерева конфигурации (файлы *.cfg сервера): имя, признак отключения, свойства и
    /// дочерние узлы.
    /// </summary>
    public class CfTreeNode
    {
        public CfTreeNode(string name, CfTreeNode parent = null)
        {
            Name = name;
            Parent = parent;
        }

        public string Name { get; set; }
        public CfTreeNode Parent { get; set; }
        public List<CfTreeNode> Children { get; set; }
        public Dictionary<string, string> CfProperties { get; set; }
        public bool Disabled { get; set; }

        public override string ToString() => Name;
    }
}
