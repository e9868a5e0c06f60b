/*
 * Declares an empty instance class with no members.
 */
namespace Belbeno.Oik.Utils;

public class EventUtil
{
}
