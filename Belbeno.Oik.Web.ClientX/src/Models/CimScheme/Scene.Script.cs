/*
 * Holds scene-level script hooks, meaning the events that elements raise through the Invoke*
 * methods and the list of elements whose scripts need periodic updates. InitElementsScriptEngine
 * needs SortedElements to be built already. It initializes every element that has a non-blank
 * script and keeps those that end up both initialized and updatable. InvokeScriptsUpdate walks
 * only that kept list.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;
#pragma warning disable CS1591
public partial class Scene
{
    #region Скриптинг

    public List<Element> ElementsWithScript { get; }

    public event Action<Element, (string propertyName, string value)> ScriptPropertyChanged;

	public event Action<string> ScriptMessageLogged;

	public List<SchemeScriptMacro> ScriptMacros { get; }
    

    public void InvokeScriptMessageLogged(string message)
    {
        ScriptMessageLogged?.Invoke(message);
    }

    public void InvokeScriptPropertyChanged(Element element, string propertyName, string value)
    {
        ScriptPropertyChanged?.Invoke(element, (propertyName, value));
    }

    public void NotifyOfSchemeScaleChanged(float scale)
    {
        SchemeCurrentScale = scale;
    }

    public void InitScriptEngine(IInfrastructure infr, string script)
    {
    }

    public void InitElementsScriptEngine()
    {
        foreach (Element element in SortedElements)
        {
            if (string.IsNullOrWhiteSpace(element.Script)) continue;
            element.InitScriptEngine();
            if (element is { IsScriptInit: true, IsScriptUpdatable: true })
                ElementsWithScript.Add(element);
        }
    }

    /// <summary>
    /// Returns true only when at least one element qualified for updates, not merely because
    /// initialization ran.
    /// </summary>
    public bool IsScriptInit()
    {
        return ElementsWithScript.Count > 0;
    }

    public void InvokeScriptsUpdate()
    {
        foreach (Element element in ElementsWithScript)
        {
            element.InvokeScriptUpdate();
        }
    }

    public void InvokeScriptFunction(string functionInfo)
    {
    }
    #endregion

}
