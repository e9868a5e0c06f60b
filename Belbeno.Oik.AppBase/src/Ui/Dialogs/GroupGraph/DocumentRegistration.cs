/*
 * Registers IGroupGraphSettingsEditor as a regular document under factory id
 * GroupGraphSettingsEditor.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs.GroupGraph;

[RegularDocument(FactoryId = "GroupGraphSettingsEditor", DocumentType = typeof(IGroupGraphSettingsEditor))]
public sealed class DocumentRegistration : DocParamsResolverBase { }
