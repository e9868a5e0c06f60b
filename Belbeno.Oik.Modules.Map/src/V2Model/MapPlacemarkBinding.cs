/*
 * Represents what a placemark is linked to: a telemetry tag, a technical parameter, a document, a
 * piece of equipment or a process, each kind using its own payload field. The static factories set
 * Type together with its payload, and the Is* flags check both. MapPlacemarkBindingDto is the
 * compact JSON form with one-letter keys, holding every payload as a single Value string. The
 * mapper extensions convert between the two, formatting addresses and ids as text on the way out
 * and parsing them back on the way in.
 */
#region

using System;
using Belbeno.Oik.Tm.Interfaces;

#endregion

namespace Belbeno.Oik.Modules.Map.V2Model
{
    public class MapPlacemarkBinding
    {
        #region Properties

        public MapPlacemarkBindingType Type { get; set; }

        public String? Name { get; set; }

        public String? Value { get; set; }

        public TmTag? TmTag { get; set; }

        public Guid? DocumentId { get; set; }

        public Guid? EquipmentId { get; set; }

        /// <summary>
        /// Prefers the explicit Name, then the tag's name, then an empty string. CreateTmTag sets
        /// no Name, so tag bindings show the tag name.
        /// </summary>
        public String NameToDisplay => Name ?? TmTag?.Name ?? String.Empty;

        /// <summary>
        /// The TmTag, Document and Equipment flags also need their payload present. The TechParam
        /// and Process flags need only the type.
        /// </summary>
        public Boolean IsTmTag => Type == MapPlacemarkBindingType.TmTag && TmTag != null;

        public Boolean IsTechParam => Type == MapPlacemarkBindingType.TechParam;

        public Boolean IsDocument => Type == MapPlacemarkBindingType.Document && DocumentId.HasValue;

        public Boolean IsEquipment => Type == MapPlacemarkBindingType.Equipment && EquipmentId.HasValue;

        public Boolean IsProcess => Type == MapPlacemarkBindingType.Process;

        #endregion

        #region Static and Constants

        public static MapPlacemarkBinding CreateTmTag(TmAddr tmAddr)
        {
            return new MapPlacemarkBinding
            {
                Type = MapPlacemarkBindingType.TmTag,
                TmTag = TmTag.Create(tmAddr)
            };
        }

        public static MapPlacemarkBinding CreateTechParam(String name, String value)
        {
            return new MapPlacemarkBinding
            {
                Type = MapPlacemarkBindingType.TechParam,
                Name = name,
                Value = value
            };
        }

        public static MapPlacemarkBinding CreateDocument(Guid id, String name)
        {
            return new MapPlacemarkBinding
            {
                Type = MapPlacemarkBindingType.Document,
                Name = name,
                DocumentId = id
            };
        }

        public static MapPlacemarkBinding CreateEquipment(Guid id, String name)
        {
            return new MapPlacemarkBinding
            {
                Type = MapPlacemarkBindingType.Equipment,
                Name = name,
                EquipmentId = id
            };
        }

        public static MapPlacemarkBinding CreateProcess(String name, String value)
        {
            return new MapPlacemarkBinding
            {
                Type = MapPlacemarkBindingType.Process,
                Name = name,
                Value = value
            };
        }

        #endregion
    }

    public class MapPlacemarkBindingDto
    {
        /// <summary>
        /// The JSON keys are t, n and v, and data written with other keys will not bind to these
        /// properties.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("t")]
        public MapPlacemarkBindingType Type { get; set; }

        [Newtonsoft.Json.JsonProperty("n")]
        public String? Name { get; set; }

        [Newtonsoft.Json.JsonProperty("v")]
        public String? Value { get; set; }
    }

    internal static class MapPlacemarkBindingMapperExtensions
    {
        public static MapPlacemarkBindingDto MapToDto(this MapPlacemarkBinding entity)
        {
            // Each type writes its own payload as the Value string: TmTag as its address text,
            // Document and Equipment as the Guid's default hyphenated form, and TechParam and
            // Process as they are. An unknown type writes null.
            String? value = entity.Type switch
            {
                MapPlacemarkBindingType.TechParam => entity.Value,
                MapPlacemarkBindingType.TmTag => entity.TmTag?.TmAddr.ToString(),
                MapPlacemarkBindingType.Document => entity.DocumentId?.ToString(),
                MapPlacemarkBindingType.Equipment => entity.EquipmentId?.ToString(),
                MapPlacemarkBindingType.Process => entity.Value,
                _ => null
            };

            var dto = new MapPlacemarkBindingDto
            {
                Name = entity.Name,
                Type = entity.Type,
                Value = value
            };

            return dto;
        }

        public static MapPlacemarkBinding MapToEntity(this MapPlacemarkBindingDto dto)
        {
            // Name and Type are copied for every type, and a type with no case below keeps only
            // those two.
            MapPlacemarkBinding entity = new MapPlacemarkBinding()
            {
                Name = dto.Name, 
                Type = dto.Type
            };
            switch (dto.Type)
            {
                case MapPlacemarkBindingType.TechParam:
                    entity.Value = dto.Value;
                    break;
                case MapPlacemarkBindingType.TmTag:
                    // A missing or malformed address throws rather than yielding a binding without
                    // a tag.
                    if (!TmAddr.TryParse(dto.Value, out TmAddr tmAddr))
                        throw new Exception("Некорректный ТМ-адрес: " + dto.Value);
                    entity.TmTag = TmTag.Create(tmAddr);
                    break;
                case MapPlacemarkBindingType.Document:
                    // Guid.TryParse fails on null, so a Document binding written without an id
                    // (Value null) throws here when read back.
                    if (!Guid.TryParse(dto.Value, out Guid documentId))
                        throw new Exception("Некорректный идентификатор документа: " + dto.Value);
                    entity.DocumentId = documentId;
                    break;
                case MapPlacemarkBindingType.Equipment:
                    if (!Guid.TryParse(dto.Value, out Guid equipmentId))
                        throw new Exception("Некорректный идентификатор оборудования: " + dto.Value);
                    entity.EquipmentId = equipmentId;
                    break;
                case MapPlacemarkBindingType.Process:
                    entity.Value = dto.Value;
                    break;
            }

            return entity;
        }
    }
}
