/*
 * Defines AutoMapper conversions between DocumentDto and XxxDocumentItem, and from DocumentDto
 * into the MQTT message DTOs. Incoming tag strings become custom tags, and outgoing tags collapse
 * back to their names. Editing is allowed only for document types without their own unique editor.
 */
using AppBaseNs.DataServices;
using AutoMapper;
using Belbeno.Oik.Tm.Dto;
using System.Linq;


namespace Belbeno.Oik.Modules.Documents.Models
{
    public class DocumentItemMapProfile : Profile
    {

        #region Конструктор.

        /// <summary>
        /// Tag types are lost in a round trip: an auto tag maps out to its name and comes back as a
        /// custom tag.
        /// </summary>
        public DocumentItemMapProfile()
        {
            // DTO -> Context.
            CreateMap<DocumentDto, XxxDocumentItem>()
                .ForMember(
                    x => x.Tags,
                    opt => opt.MapFrom(
                        x => x.Tags.Select(x => XxxDocumentTag.CreateCustom(x))
                    )
                )
                .ForMember(
                    x => x.IsEditingAllowed,
                    opt => opt.MapFrom(
                        x => !DocumentHelper.Create(x.DocType).HasOwnUniqueEditor
                    )
                );

            // Context -> DTO.
            CreateMap<XxxDocumentItem, DocumentDto>()
                .ForMember(
                    x => x.Tags,
                    opt => opt.MapFrom(
                        x => x.Tags.Select(tag => tag.Name)
                    )
                );

            // Forward mapping.
            CreateMap<DocumentDto, MqttDocumentDto>();
            CreateMap<DocumentDto, MqttDocumentWithTagDto>();
            CreateMap<DocumentDto, MqttDocumentWithNewNameDto>();
        }

        #endregion

    }
}
