/*
 * Records the Fody and PropertyChanged version strings as internal constants.
 */
using System.Diagnostics.CodeAnalysis;

internal class ProcessedByFody
{
    internal const string FodyVersion = "3.3.2.0";
    internal const string PropertyChanged = "2.6.0.0";
}
