/*
 * Turns JSON definitions of user-defined elements into library items keyed by Guid in
 * CustomElementsLibrary. CreateElementByNodeClassId resolves custom nodes only through this
 * library, so a node whose item is missing is skipped.
 */
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

partial class Scene
{
    /// <summary>
    /// Заполняет библиотеку пользовательских элементов из JSON, полученного с сервера.
    /// </summary>
    /// <param name="customElementsLibrary">ИД пользовательских элементов и их JSON-код</param>
    private void FillCustomElementsLibrary(Dictionary<Guid, string> customElementsLibrary)
    {
        foreach (var customElement in customElementsLibrary)
        {
            try
            {
                JsonCimCustomElement obj = JsonConvert.DeserializeObject<JsonCimCustomElement>(customElement.Value);
                CustomElementsLibrary.Add(customElement.Key,
                    new CustomElementLibItem(customElement.Key, obj.Width, obj.Height, obj.GeometryOn, obj.GeometryOff));
            }
            catch (Exception e)
            {
                // Bad JSON, a null result or a duplicate key stops the loop at the first failing
                // entry. Only the message is kept, and entries added before the failure remain in
                // the library.
                throw new CimSchemeParserException("Некорректный формат пользовательского элемента: " + e.Message);
            }
        }
    }
}
#pragma warning restore CS1591
