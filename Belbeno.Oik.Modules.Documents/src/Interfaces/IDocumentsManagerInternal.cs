/*
 * Documents manager that also exposes its DataContext to code inside this assembly.
 */
using Belbeno.Oik.Modules.Documents.Data;

namespace Belbeno.Oik.Modules.Documents.Interfaces;

internal interface IDocumentsManagerInternal : IDocumentsManager
{
    DataContext LocalDataContext { get; }
}
