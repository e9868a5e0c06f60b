/*
 * Adds the database service and the data context to the infrastructure contract.
 */
using AppBaseNs.DataServices;

namespace AppBaseNs.Interfaces
{
    public partial interface IInfrastructure
    {
        DbService DbService { get; }
        DataContext DataContext { get; }
    }
}
