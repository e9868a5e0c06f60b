/*
 * Plain property bag holding an integer key, a name and a short category code.
 */
namespace Belbeno.Oik.Modules.Cim.Data;

public class CimClassDto
{
    public int Id { get; set; }

    public string Name { get; set; }

    public short Category { get; set; }
}
