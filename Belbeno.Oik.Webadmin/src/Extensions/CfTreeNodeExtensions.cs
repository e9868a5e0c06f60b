/*
 * Converts configuration trees of CfTreeNode between nested form and a flat list in which each
 * entry's Name is its full path, and maps program names to icons and short names. A full path is a
 * separator before each level's name, computed by walking Parent links to the root. ToFlatList
 * writes each parent before its children, and FromFlatList relies on that order to rebuild Parent
 * and Children links from the path depth. FindEqualNodeInTree and GetParentByFullName compare full
 * paths, so they need nodes whose Parent chain is set, as FromFlatList builds them.
 */
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Telerik.SvgIcons;

namespace Belbeno.Oik.Webadmin.Extensions;

public static class CfTreeNodeExtensions
{
    public static ISvgIcon Icon(this MSTreeNode node) => IconByName(node.ProgName);

    public static string NormalizedProgName(this MSTreeNode node) => NormalizeName(node.ProgName);
    
    /// <summary>
    /// Each arm maps a short program name and its file-name alias to the same icon, so callers need
    /// not normalize first. Matching is exact and case-sensitive, and any other name gets the gear
    /// icon.
    /// </summary>
    public static ISvgIcon IconByName(string progName) =>

        progName switch
        {
            "portcore" or "_master_.exe" => BelbenoSvgIcons.ServerRoot,
            "rbsrv" or "rbase.dll" => SvgIcon.DataSql,
            "pcsrv" or "tmserv.dll" => SvgIcon.Data,
            "delta_pc" or "delta_nt.exe" => SvgIcon.Export,
            "_ext_pc" or "_extern" => SvgIcon.Exe,
            "tmcalc_pc" or "tmcalc.exe" => SvgIcon.Calculator,
            "ElectricTopology" => SvgIcon.Share,
            _ => SvgIcon.Gear
        };
    
    /// <summary>
    /// Only file-style aliases are rewritten. "_master_.exe" has no arm here and is returned
    /// unchanged, although IconByName pairs it with "portcore".
    /// </summary>
    public static string NormalizeName(string progName) =>
        progName switch
        {
            "rbase.dll" => "rbsrv",
            "tmserv.dll" => "pcsrv",
            "delta_nt.exe" => "delta_pc",
            "_extern" => "_ext_pc",
            "tmcalc.exe" => "tmcalc_pc",
            _ => progName
        };

    /// <summary>
    /// Поиск родителя с указанным полным именем
    /// </summary>
    /// <param name="node">Текущий нод</param>
    /// <param name="sep">Разделитель имени нода</param>
    /// <param name="parentFullName">Полное имя родительского нода</param>
    /// <returns></returns>
    public static CfTreeNode? GetParentByFullName(this CfTreeNode node, char sep, string parentFullName)
    {
        // The search starts at the parent, so the node itself never matches. Each step recomputes
        // a full name up to the root, so cost grows with the square of the depth.
        var parent = node.Parent;
        while (parent != null)
        {
            if (parent.GetFullName(sep).Equals(parentFullName)) return parent;
            parent = parent.Parent;
        }
        return null;
    }

    /// <summary>
    /// Построение полного имени нода. Параллельно идет вызов до корня через parent
    /// </summary>
    /// <param name="node"></param>
    /// <param name="sep"></param>
    /// <returns></returns>
    public static string GetFullName(this CfTreeNode node, char Sep)
    {
        // With '/', a node "a" under root "root" gives "/root/a". The root's own result is
        // "/root", so every full name starts with the separator.
        string fullName = new(Sep, 1);
        fullName += node.Name;
        
        if (node.Parent != null)
        {
            fullName = node.Parent.GetFullName(Sep) + fullName;
        }
        return fullName;
    }

    /// <summary>
    /// Представление иерархического списка узлов в виде плоского списка без иерархии, но с установленным полем Parent
    /// </summary>
    /// <param name="node"></param>
    /// <param name="separator"></param>
    /// <param name="parentName">Полное имя вышестоящего узла</param>
    public static List<CfTreeNode>? ToFlatList(this CfTreeNode node, char separator, string parentName = "")
    {
        return new List<CfTreeNode>() { node }.ToFlatList(separator, parentName);
    }

    /// <summary>
    /// Метод возвращает список узлов, но с установленным полем Parent
    /// </summary>
    /// <param name="treeList">Перечень узлов для преобразования в плоский список</param>
    /// <param name="separator">Разделитель между узлами для создания имени вышестоящего узла</param>
    /// <param name="parentName">Полное имя вышестоящего узла</param>
    /// <returns></returns>
    public static List<CfTreeNode>? ToFlatList(this List<CfTreeNode> treeList, char separator, string parentName = "")
    {
        if (treeList == null)
            return null;
        List<CfTreeNode> flatList = new();
        foreach (var node in treeList)
        {
            // With the default empty parentName, a top-level "a" becomes "/a" and its child
            // "/a/b", the same shape GetFullName produces. Properties are copied into a new
            // dictionary, so the flat list shares no dictionary with the tree.
            CfTreeNode newNode = new($"{parentName}{separator}{node.Name}")
            {
                Disabled = node.Disabled
            };
            
            if (node.CfProperties != null)
                newNode.CfProperties = new Dictionary<string, string>(node.CfProperties);
            flatList.Add(newNode);
            if (node.Children != null && node.Children.Any())
            {
                // The child's prefix is the new node's full path, and children are added right
                // after their parent, which is the order FromFlatList expects.
                var childFlatList = node.Children.ToFlatList(separator, newNode.Name);
                if (childFlatList != null)
                    flatList.AddRange(childFlatList);
            }
        }
        return flatList;
    }

    /// <summary>
    /// Преобразование плоского списка в иерархический
    /// </summary>
    /// <param name="flatList"></param>
    /// <param name="sep"></param>
    /// <returns></returns>
    /// <exception cref="FormatException">Возможные ошибки плоского списка</exception>
    public static List<CfTreeNode>? FromFlatList(this List<CfTreeNode> flatList, char sep)
    {
        string strEx = "List<CfTreeNode>? FromFlatList tree error";
        if (flatList == null) return null;

        List<CfTreeNode> resultTree = new();
        var prevName = "";
        int prevSplitLength = 0;
        CfTreeNode? NewNode = null;
        CfTreeNode? ParentNode = null;

        foreach (var node in flatList)
        {
            // Empty entries are dropped, so the leading separator is ignored: "/a/b" splits to
            // ["a","b"], depth 2. An entry that splits to nothing is skipped and leaves the
            // previous-entry state as it was.
            var split = node.Name.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (split.Any())
            {
                // The depth change from the previous entry picks the case: 1 means a child of the
                // previous node, 0 a sibling, below 0 a climb back up, and above 1 an error. The
                // first entry is compared against depth 0, so it must have depth 1.
                int currentSplitLength = (split.Length - prevSplitLength);
                switch (currentSplitLength)
                {
                    case < 0: // если предыдущий уровень с предыдущим узлом не смыкается, то создаем имя родителя по длине уровня текущего
                        // The ancestor path is rebuilt from all but the last segment. After
                        // "/a/b/c", the entry "/a/d" gives "/a", which is then looked up among the
                        // ancestors of the previous node.
                        string parentName = "";
                        for (int i = 0; i < split.Length - 1; i++)
                        {
                            parentName += $"{sep}{split[i]}";
                        }

                        ParentNode = null;
                        if (!string.IsNullOrEmpty(parentName) && prevName.StartsWith(parentName))
                        {
                            if (NewNode != null)
                                ParentNode = NewNode.GetParentByFullName(sep, parentName);
                            if (ParentNode == null)
                                throw new Exception($"{strEx} (couldn't find common parent {node.Name})");
                        }

                        // A top-level entry, or one whose ancestor path is not found this way,
                        // becomes a new root: depth change 1 with no previous node. A found
                        // ancestor turns the entry into a sibling case with that parent.
                        if (ParentNode == null)
                        {
                            currentSplitLength = 1;
                            prevName = string.Empty;
                            NewNode = null;
                        }
                        else
                            currentSplitLength = 0;
                        break;
                }

                switch (currentSplitLength)
                {
                    case < 2 and > -1:
                        if (currentSplitLength == 1) //если уровень отличается на 1
                        {
                            // обработка ошибки типа "а/б" -> "а/б/в/г"
                            if (!string.IsNullOrEmpty(prevName) && !node.Name.StartsWith(prevName))
                                throw new Exception($"{strEx} (sequence error {node.Name})");
                            // Only here does the parent move down a level. In the sibling case,
                            // ParentNode keeps the value set by the previous entry or by the
                            // climb-up branch.
                            ParentNode = NewNode;
                        }

                        // The node keeps only its last path segment as Name, and the constructor
                        // receives its parent.
                        NewNode = new(split.Last(), ParentNode) { Disabled = node.Disabled };
                        if (node.CfProperties != null)
                            NewNode.CfProperties = new(node.CfProperties);

                        if (ParentNode != null)
                        {
                            // The Children list is created on first use.
                            ParentNode.Children ??= new();
                            ParentNode.Children.Add(NewNode);
                        }
                        else
                            resultTree.Add(NewNode);

                        break;
                    default:
                        throw new Exception($"{strEx} (level increase too big {node.Name})");
                }

                // These two values describe the previous entry for the next iteration's depth and
                // prefix checks.
                prevSplitLength = split.Length;
                prevName = node.Name;
            }
        }
        return resultTree;
    }

    /// <summary>
    /// Поиск узла, равного узлу нужного нам хоста/приложения по имени, дополнительным параметрам
    /// </summary>
    /// <param name="nodeToFind">искомый узел</param>
    /// <returns>Вернет узел</returns>
    public static CfTreeNode? FindEqualNodeInTree(this List<CfTreeNode> treeList, CfTreeNode nodeToFind, char sep)
    {
        // Every node at this level is tested before any subtree is searched, so a match nearer the
        // top wins over a deeper one. A match needs equal Disabled, full path and property
        // dictionaries.
        foreach (var node in treeList)
        {
            //обход по узлам до нахождения подходящего
            if (node.Disabled == nodeToFind.Disabled && node.GetFullName(sep).Equals(nodeToFind.GetFullName(sep)) && 
                DictionaryExtensions.DictionaryEquals(node.CfProperties, nodeToFind.CfProperties))
            {
                return node;
            }
        }

        foreach (var node in treeList)
        {
            if (node.Children is not null)
            {
                var child = FindEqualNodeInTree(node.Children, nodeToFind, sep);
                if (child is not null)
                {
                    return child;
                }
            }
        }
        return null;
    }
    
    public static bool CheckNodeForNameAndParam(this CfTreeNode aNode, string name, string param, string paramValue)
    {
        // Returns true only when the name matches exactly and the property exists with an exactly
        // equal value. A null property dictionary or a missing key gives false.
        bool isNeededNode = false;
        if (aNode.Name.Equals(name))
        {
            if (aNode.CfProperties is not null)
            {
                if (aNode.CfProperties.TryGetValue(param, out string? hostValue))
                {
                    return hostValue.Equals(paramValue);
                }
            }
        }
        return isNeededNode;
    }
}
