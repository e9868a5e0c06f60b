/*
 * View that shows a search match, given as a path of CIM tree nodes.
 */
using System.Collections.Generic;
using AppBaseNs.DataPresentation;

namespace AppBaseNs.Interfaces
{
    public interface ISelectCimEquipmentView
    {
        void ShowSearchMatch(List<CimTreeNode> path);
    }
}
