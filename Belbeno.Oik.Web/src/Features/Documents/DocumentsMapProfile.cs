/*
 * Registers an AutoMapper map from Document to the catalog query's response DTO, copying matching
 * members by name.
 */
using AutoMapper;
using Belbeno.Oik.Web.Infrastructure.Models;

namespace Belbeno.Oik.Web.Features.Documents;

public class DocumentsMapProfile : Profile
{
    public DocumentsMapProfile()
    {
        CreateMap<Document, QueryCatalog.Response.Dto>();
    }
}
