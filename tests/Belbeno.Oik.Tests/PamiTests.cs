using Belbeno.Oik.Pami;
using Xunit;

namespace Belbeno.Oik.Tests;

public class PamiTests
{
    [Fact]
    public void PamiStatusKeepsTheServersNumbering()
    {
        Assert.Equal(0, (int)PamiStatus.Good);
        Assert.Equal(7, (int)PamiStatus.BadDPlusPlus);
    }
}
