/*
 * Pairs a placard scale factor with a display label and supplies the fixed list of five choices.
 */
using System.Collections.Generic;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel;

public class SchemePlacardScale
{
    public float Scale { get; }
    public string Name { get; }

    public SchemePlacardScale(float scale, string name)
    {
        Scale = scale;
        Name = name;
    }

    public static IEnumerable<SchemePlacardScale> CreateCollection()
    {
        // Ordered from smallest to largest, the factors step by about 1.2 around 1: 1.2 × 1.2 =
        // 1.44, 1 / 1.2 ≈ 0.83 and 1 / 1.44 ≈ 0.69.
        return new[]
        {
            new SchemePlacardScale(0.69f, "Ещё меньше"),
            new SchemePlacardScale(0.83f, "Меньше"),
            new SchemePlacardScale(1f, "Обычный"),
            new SchemePlacardScale(1.2f, "Больше"),
            new SchemePlacardScale(1.44f, "Ещё больше")
        };
    }
}
