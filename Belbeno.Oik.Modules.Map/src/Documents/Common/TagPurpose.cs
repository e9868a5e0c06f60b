/*
 * Lists what a tag is used for; values 2 and 4 are left unassigned.
 */
namespace Belbeno.Oik.Modules.Map.Documents.Common;

public enum TagPurpose
{
    Unknown = 0,
    MainView = 1,
    General = 3,
    Latitude = 5,
    Longitude = 6
}
