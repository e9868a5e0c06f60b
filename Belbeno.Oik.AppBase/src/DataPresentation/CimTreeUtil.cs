/*
 * Searches and walks a CIM tree held as a sequence of roots. FindMatches collects each equipment
 * node whose name matches a query. FindFirstEquipmentById returns the first equipment with a given
 * Id. BuildPathToRoot lists the chain from the topmost ancestor down to a node. Both searches
 * recurse depth first, testing a node before its children and taking the roots in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belbeno.Oik.Utils;


namespace AppBaseNs.DataPresentation;

public static class CimTreeUtil
{
    public static List<CimEquipmentNode> FindMatches(
        this IEnumerable<CimTreeNode> roots, 
        string query,
        bool isCaseSensitive,
        bool isWholeWord)
    {
        var matches = new List<CimEquipmentNode>();

        void Collect(CimTreeNode node)
        {
            // Only equipment nodes are tested, but every node is descended into, so equipment
            // under a non-matching substation or bay is still collected.
            if (node is CimEquipmentNode e &&
                e.Name.IsMatch(query, isCaseSensitive, isWholeWord))
            {
                matches.Add(e);
            }

            foreach (var child in node.Children)
            {
                Collect(child);
            }
        }

        foreach (var root in roots)
        {
            Collect(root);
        }

        return matches;
    }
    
    /// <summary>
    /// Найти первое оборудование с заданным Id в дереве.
    /// </summary>
    public static CimEquipmentNode? FindFirstEquipmentById(
        this IEnumerable<CimTreeNode> roots, 
        Guid id)
    {
        CimEquipmentNode? Find(CimTreeNode node)
        {
            if (node is CimEquipmentNode e &&
                e.Id == id)
            {
                return e;
            }

            foreach (var child in node.Children)
            {
                var found = Find(child);
                if (found != null)
                    return found;
            }

            return null;
        }

        foreach (var root in roots)
        {
            var match = Find(root);
            if (match != null)
            {
                return match;
            }
        }

        return null;
    }

    public static List<CimTreeNode> BuildPathToRoot(CimTreeNode node)
    {
        var path = new List<CimTreeNode>();

        for (var n = node; n != null; n = n.Parent)
        {
            path.Add(n);
        }

        // The loop adds the node first and its ancestors after it, so reversing puts the topmost
        // ancestor first: a node C with parent B and grandparent A yields [A, B, C].
        path.Reverse();
        return path;
    }
}
