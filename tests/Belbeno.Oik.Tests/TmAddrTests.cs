/*
 * Tests TmAddr through its public methods: parsing text with or without a type prefix, printing it
 * back, packing the address into an integer TMA, and equality with and without the type.
 */
using Belbeno.Oik.Tm.Interfaces;
using Xunit;

namespace Belbeno.Oik.Tests;

public class TmAddrTests
{
  /// <summary>
  /// Case, surrounding spaces, dot separators and a colon after the prefix all parse, and print
  /// with an upper-case prefix and colons; without a prefix the type is Unknown and prints bare.
  /// </summary>
  [Theory]
  [InlineData("#TC1:2:3", TmType.Status, "#TC1:2:3")]
  [InlineData("#TT20:1:1", TmType.Analog, "#TT20:1:1")]
  [InlineData("#TI0:0:0", TmType.Accum, "#TI0:0:0")]
  [InlineData(" #tc1:2:3 ", TmType.Status, "#TC1:2:3")]
  [InlineData("#TC5.2.17", TmType.Status, "#TC5:2:17")]
  [InlineData("#TT:0:1:1", TmType.Analog, "#TT0:1:1")]
  [InlineData("255:255:65535", TmType.Unknown, "255:255:65535")]
  public void ParsesAndPrints(string text, TmType type, string printed)
  {
    Assert.True(TmAddr.TryParse(text, out var tmAddr));
    Assert.Equal(type, tmAddr.Type);
    Assert.Equal(printed, tmAddr.ToString());
    // Printing and parsing again with the type must give an equal address.
    Assert.True(TmAddr.TryParse(tmAddr.ToString(), out var again, type));
    Assert.Equal(tmAddr, again);
  }

  [Fact]
  public void AskedTypeFillsAPlainAddress()
  {
    Assert.True(TmAddr.TryParse("1:2:3", out var tmAddr, TmType.Analog));
    Assert.Equal(new TmAddr(TmType.Analog, 1, 2, 3), tmAddr);
    Assert.Equal("1:2:3", tmAddr.ToShortString());
  }

  [Theory]
  [InlineData("")]
  [InlineData("#TC1:2")]
  [InlineData("#XX1:2:3")]
  [InlineData("#TC256:1:1")]
  public void RejectsMalformed(string text)
  {
    // Channel 256 is refused while 255 parses.
    Assert.False(TmAddr.TryParse(text, out var tmAddr));
    // A failed parse leaves null in the out value.
    Assert.Null(tmAddr);
  }

  [Fact]
  public void RejectsAPrefixOfAnotherTypeThanAsked()
  {
    Assert.False(TmAddr.TryParse("#TT1:2:3", out _, TmType.Status));
    Assert.True(TmAddr.TryParse("#TT1:2:3", out _, TmType.Analog));
  }

  [Fact]
  public void TmaPacksChannelRtuPoint()
  {
    // 1, 2, 3 packs as 0x01 in the top byte, 0x02 in the next and 3 in the low 16 bits; ToFullTma
    // puts the type above bit 32.
    Assert.Equal(0x01020003, new TmAddr(TmType.Status, 1, 2, 3).ToTma());
    Assert.Equal(((long)TmType.Analog << 32) | 0x01020003, new TmAddr(TmType.Analog, 1, 2, 3).ToFullTma());
    // the channel's top bit is the sign bit of the packed address
    Assert.Equal((255, 255, 65535), TmAddr.CreateFromTma(TmType.Status, TmAddr.EncodeTma(255, 255, 65535)).GetTuple());
  }

  [Fact]
  public void EqualityNeedsTheSameType()
  {
    Assert.NotEqual(new TmAddr(TmType.Status, 1, 2, 3), new TmAddr(TmType.Analog, 1, 2, 3));
    // Equals with three numbers compares only the address parts, not the type.
    Assert.True(new TmAddr(TmType.Status, 1, 2, 3).Equals(1, 2, 3));
  }
}
