namespace Belbeno.Oik.Webadmin.Models;

/// <summary>The texts a yes/no column shows.</summary>
public class BoolPresentation
{
    public string TrueText { get; set; } = "Да";
    public string FalseText { get; set; } = "Нет";
}
