/*
 * Three classes number their instances in creation order from separate static counters, so the
 * first instance of each gets 1; the window and enum carry no behavior.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace AppNs
{
  public class JoClass0
  {
    private static int _num;

    public int Num { get; set; }

    public JoClass0()
    { Num = _num = _num + 1; }
  }

  public class JoClass1
  {
    private static int _num;

    public string Text { get; set; }
    public int Num { get; set; }

    /// <summary>
    /// Text stays null here; only Num is assigned from the counter.
    /// </summary>
    public JoClass1()
    { Num = _num = _num + 1; }

  }

  public class JoClass2
  {
    private static int _num;

    public int Num { get; set; }

    public JoClass2()
    { Num = _num = _num + 1; }

  }

  public partial class TestWindow : RadWindow
  {


  }

  public enum JoEnum1 { G1, G2, G3 }
}
