/*
 * Declares a MEF part shared within its container and exported both by type and under the name
 * DummyModel. Construction draws a new runtime id and creates a DummyModel2, which Item exports
 * under two more names.
 */
using System.ComponentModel.Composition;
using Belbeno.Oik.Utils;

namespace AppBaseNs.InfrastructureNs;

[Export]
[Export("DummyModel")]
[PartCreationPolicy (CreationPolicy.Shared)]
class DummyModel : IPartImportsSatisfiedNotification, IDummyModel, IDummyModel1, IDummyModel2, IDummyModel3
{
    public int Id { get; set; }

    [Export("MyItem1")]
    [Export("MyItem2")]
    internal IDummyModel1 Item { get; set; }

    [ImportingConstructor]
    internal DummyModel()
    {
        Id = GlobalUtil.NextRuntimeId();
        Item = new DummyModel2();
    }

    public void OnImportsSatisfied()
    {
    }
}
