/*
 * Defines an analog direction flag and a status scale numbered 0 to 7.
 */
namespace Belbeno.Oik.Pami;

public enum ConfigTmAnalogDirection
{
    Change,
    NoChange
}

public enum PamiStatus
{
    /// <summary>
    /// Being zero, Good is the default for an unset PamiStatus.
    /// </summary>
    Good = 0,
    ProbablyBad = 1,
    Bad = 2,
    BadK = 3,
    BadD = 4,
    Bad3D = 5,
    BadDPlus = 6,
    BadDPlusPlus = 7
}
