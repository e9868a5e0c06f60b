/*
 * Registers the map designer document type and resolves its document id from the map id in the
 * application settings.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.Interfaces;

namespace Belbeno.Oik.Modules.Map.Documents.Design
{
  [RegularDocument(FactoryIds.MapDesigner, typeof(IMapDesigner), FactoryName = "Редактор карты (устаревш.)", IconKey = "|TabMap")]
  public sealed class DocumentRegistration : DocParamsResolverBase
  {
    public override VarKey ResolveDocId()
    {
      var settings = InitialModule.Instance.Infr.DataContext.GetAppSettings();
      // Each call wraps the current MapId in a new VarKey.
      return new VarKey(settings.MapId);
    }
  }
}
