/*
 * Declares a MEF part exported as IDummyModel2 with a non-shared policy, so each import builds a
 * new instance with its own runtime id.
 */
using System.ComponentModel.Composition;
using Belbeno.Oik.Utils;

namespace AppBaseNs.InfrastructureNs;

[Export(typeof(IDummyModel2))]
[PartCreationPolicy(CreationPolicy.NonShared)]
class DummyModel2: IPartImportsSatisfiedNotification, IDummyModel, IDummyModel1, IDummyModel2, IDummyModel3
{
    public int Id { get; set; }

    [ImportingConstructor]
    internal DummyModel2()
    {
        Id = GlobalUtil.NextRuntimeId();
    }

    public void OnImportsSatisfied()
    {
    }
}
