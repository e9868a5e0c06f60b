/*
 * Builds a CIM scene from the scheme XML, a dictionary of style XML by key, the custom element
 * library and the scheme settings. The constructor first creates every collection empty and sets
 * the built-in script macros and default colours. It then parses the scheme, looks up its style
 * and parses that. Sizes, colours, voltage levels, the library and the elements are filled in a
 * fixed order. Any parse failure, or an unknown style key, ends in CimSchemeParserException.
 */
using System.Xml;
using System.Xml.Serialization;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// Making a CIM scheme: the scheme XML, its style (by the scheme's style key, from the server's
/// styles or the built-in ones) and the custom element library give the sizes, colours, voltage
/// levels and elements. After the desktop CIM scheme model.
/// </summary>
public partial class Scene
{
    public Scene(Guid id, string content, Dictionary<string, string> stylesDictionary,
        Dictionary<Guid, string> customElementsLibrary, SchemeSettings schemeSettings)
    {
        // All collections exist before any fill step runs, so each step adds to collections that
        // are already in place.
        IndexedTmStatuses = new Dictionary<int, TmStatus>();
        IndexedTmAnalogs = new Dictionary<int, TmAnalog>();
        IndexedTmAccums = new Dictionary<int, TmAccum>();
        SortedElements = new List<Element>();
        IndexedElements = new Dictionary<Guid, Element>();
        VoltageLevels = new Dictionary<string, Scheme.VoltageLevel>();
        DetailLevels = new Dictionary<int, Scheme.DetailLevel>();
        CustomElementsLibrary = new Dictionary<Guid, CustomElementLibItem>();
        ElementsWithScript = new List<Element>();
        ScriptMacros = BuiltinScriptMacros();
        ColorIsGrounded = Draw.ColorIsGroundedDefault;
        ColorIsNotVoltaged = Draw.ColorIsNotVoltagedDefault;

        // A parse failure throws here, before Id or the settings are assigned.
        var xmlCim = Deserialize<XmlCimScheme>(content, "Некорректный формат файла схемы");

        // Works on a copy, so the caller's dictionary is left unchanged; a null dictionary counts
        // as empty.
        var styles = new Dictionary<string, string>(stylesDictionary ?? new Dictionary<string, string>());
        // Only built-in styles whose keys the server's set lacks are added, so a server style with
        // the same key overrides the built-in one.
        styles.AddRange(GetBuiltinStyles().Where(s => !styles.ContainsKey(s.Key)));
        if (!styles.TryGetValue(xmlCim.StyleKey, out var styleContent))
            throw new CimSchemeParserException("Неизвестный идентификатор стиля схемы");
        var xmlStyle = Deserialize<XmlCimStyle>(styleContent, "Некорректный формат стиля схемы");

        Id = id;
        SchemeSettings = schemeSettings;

        // The voltage levels and the custom library are filled before CreateElements runs, and
        // SetBound runs after the elements exist.
        SetSizeAndColors(xmlCim, xmlStyle);
        FillVoltageLevels(xmlStyle);
        FillCustomElementsLibrary(customElementsLibrary ?? new Dictionary<Guid, string>());
        CreateElements(xmlCim, xmlStyle);
        SetBound();
    }

    /// <summary>
    /// Turns any failure, or a result that is null or not a T, into CimSchemeParserException. The
    /// cause's message is appended to the given text.
    /// </summary>
    private static T Deserialize<T>(string content, string error) where T : class
    {
        try
        {
            using var input = new StringReader(content);
            using var reader = XmlReader.Create(input);
            return new XmlSerializer(typeof(T)).Deserialize(reader) as T ?? throw new CimSchemeParserException(error);
        }
        catch (CimSchemeParserException)
        {
            // Rethrows the method's own exception unchanged, so the catch below does not wrap it a
            // second time.
            throw;
        }
        catch (Exception ex)
        {
            throw new CimSchemeParserException(error + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Builds a new list on each call, so every scene gets its own macro objects.
    /// </summary>
    private static List<SchemeScriptMacro> BuiltinScriptMacros() => new List<SchemeScriptMacro>()
    {
      new SchemeScriptMacro()
      {
        // The macros are script text. When the main status is on, each moves the element by (+10,
        // +5); otherwise it moves it back. When the status is unreliable, the element stays put.
        // The second macro reads a global _TS instead of initializing a status. The third takes
        // its offsets from ARG_X and ARG_Y, which its Args list names.
        Name = "FN_MOVE_ELEMENT",
        Content = "\n        var ts = initTmStatusMain();\n        \n        function update() {\n          if (isTmStatusFlagRaised(ts, tmFlagUnreliable)) {\n          }\n          else if (isTmStatusOn(ts)) {\n            setProperty('x', getProperty('x') + 10);\n            setProperty('y', getProperty('y') + 5);\n          }\n          else {\n            setProperty('x', getProperty('x') - 10);\n            setProperty('y', getProperty('y') - 5);\n          }\n        }"
      },
      new SchemeScriptMacro()
      {
        Name = "FN_MOVE_ELEMENT_WITH_GLOBAL",
        Content = "\n        function update() {\n          if (isTmStatusFlagRaised(_TS, tmFlagUnreliable)) {\n          }\n          else if (isTmStatusOn(_TS)) {\n            setProperty('x', getProperty('x') + 10);\n            setProperty('y', getProperty('y') + 5);\n          }\n          else {\n            setProperty('x', getProperty('x') - 10);\n            setProperty('y', getProperty('y') - 5);\n          }\n        }"
      },
      new SchemeScriptMacro()
      {
        Name = "FN_MOVE_ELEMENT_WITH_AND_ARGS",
        Args = new List<string>()
        {
          "ARG_X",
          "ARG_Y"
        },
        Content = "\n        var ts = initTmStatusMain();\n        \n        function update() {\n          if (isTmStatusFlagRaised(ts, tmFlagUnreliable)) {\n          }\n          else if (isTmStatusOn(ts)) {\n            setProperty('x', getProperty('x') + ARG_X);\n            setProperty('y', getProperty('y') + ARG_Y);\n          }\n          else {\n            setProperty('x', getProperty('x') - ARG_X);\n            setProperty('y', getProperty('y') - ARG_Y);\n          }\n        }"
      }
    };
}
