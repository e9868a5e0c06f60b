/*
 * Code-behind that builds the view from XAML and moves keyboard focus into the FilterName field on
 * each render, if the field exists.
 */
using System.Windows;
using System.Windows.Media;

namespace AppBaseNs.Ui.Dialogs
{
  public partial class SelectCimSubstationView
  {
    #region Конструктор

    public SelectCimSubstationView()
    {
      InitializeComponent();
    }

    #endregion

    #region Обработчики событий

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      FilterName?.Focus();
    }

    #endregion
  }
}
