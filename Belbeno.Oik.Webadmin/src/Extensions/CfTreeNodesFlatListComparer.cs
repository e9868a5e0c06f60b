using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Utils;

namespace Belbeno.Oik.Webadmin.Extensions;

/// <summary>
/// Compares nodes by their own name, Disabled flag and properties only, not by their parents, so it
/// fits flat lists where Name already holds the full path.
/// </summary>
public class CfTreeNodesFlatListComparer : IEqualityComparer<CfTreeNode>
{
    /// <summary>
    /// Метод для сранения 2х узлов по параметрами в CfProperties без учета ключа (key)
    /// </summary>
    /// <param name="x">Узел, вызывающий сравнение</param>
    /// <param name="y">Сравниваемый узел</param>
    /// <returns>true - если узлы равны, иначе false</returns>
    public bool Equals(CfTreeNode? x, CfTreeNode? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        // A node without properties never equals another node, even one that also has none, unless
        // they are the same instance.
        if (x.CfProperties == null || y.CfProperties == null) return false;

        return x.Disabled == y.Disabled && x.Name.Equals(y.Name) &&
               DictionaryExtensions.DictionaryEquals(x.CfProperties, y.CfProperties);
    }

    /// <summary>
    /// Метод возвращает хеш для обьекта, для использования во всяких словарях и т.п.
    /// </summary>
    /// <param name="obj">Обьект CfTreeNode для вычисления хеша</param>
    /// <returns>Вернет хеш обьекта, а если он null, то - 0</returns>
    public int GetHashCode(CfTreeNode obj)
    {
        if (obj is null) return 0;
        // XOR does not depend on order, so dictionaries with the same pairs give the same hash
        // whatever order they are enumerated in.
        var hashProductName = obj.Disabled.GetHashCode() ^ obj.Name.GetHashCode();
        //Get hash code for the params field if it is not null.
        if (obj.CfProperties != null)
        {
            foreach (KeyValuePair<string,string> param in obj.CfProperties)
            {
                hashProductName ^= param.Key.GetHashCode() ^ param.Value.GetHashCode();
            }
        }
        return hashProductName.GetHashCode();
    }

 
}
