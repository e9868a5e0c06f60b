/*
 * Converts the Operj entities (templates, tags, parameters, parameter enum entries, journal
 * records and record comments) to and from their DTOs, copying fields one to one. Two mappings
 * substitute text when the DTO value is null: a parameter default becomes the JSON literal "null",
 * and record parameter values become "{}", so the entity never receives null there. Records also
 * get two specialised DTO builders. One adds a formatted time and object name for reports. The
 * other prepares a copy as a new replacement record.
 */
using System;
using Belbeno.Oik.Modules.Documents.Models;
using AppBaseNs.DataServices;
using Newtonsoft.Json;

namespace Belbeno.Oik.Modules.Documents.Models
{
    internal static class OperjMapperExtensions
    {
        public static OperjTemplate MapToEntity(this OperjTemplateDto dto) => new OperjTemplate
        {
            Id = dto.Id,
            Name = dto.Name,
            TemplateText = dto.TemplateText,
            IsActive = dto.IsActive,
            Color = dto.Color,
            BindingKind = dto.BindingKind,
        };

        public static OperjTemplateDto MapToDto(this OperjTemplate entity) => new OperjTemplateDto
        {
            Id = entity.Id,
            Name = entity.Name,
            TemplateText = entity.TemplateText,
            IsActive = entity.IsActive,
            Color = entity.Color,
            BindingKind = entity.BindingKind,
        };

        public static OperjTag MapToEntity(this OperjTagDto dto) => new OperjTag
        {
            Id = dto.Id,
            Name = dto.Name,
            OrderIx = dto.OrderIx,
            IsActive = dto.IsActive,
        };

        public static OperjTagDto MapToDto(this OperjTag entity) => new OperjTagDto
        {
            Id = entity.Id,
            Name = entity.Name,
            OrderIx = entity.OrderIx,
            IsActive = entity.IsActive,
        };

        /// <summary>
        /// A missing default is stored as the JSON literal "null". MapToDto passes DefaultValueJson
        /// back unchanged, so a null default comes back from a round trip as "null", not null.
        /// </summary>
        public static OperjParameter MapToEntity(this OperjParameterDto dto) => new OperjParameter
        {
            Id = dto.Id,
            Code = dto.Code,
            Description = dto.Description,
            DataType = dto.DataType,
            IsActive = dto.IsActive,
            DefaultValueJson = dto.DefaultValue ?? "null",
        };

        public static OperjParameterDto MapToDto(this OperjParameter entity) => new OperjParameterDto
        {
            Id = entity.Id,
            Code = entity.Code,
            Description = entity.Description,
            DataType = entity.DataType,
            IsActive = entity.IsActive,
            DefaultValue = entity.DefaultValueJson,
        };

        public static OperjParameterEnum MapToEntity(this OperjParameterEnumDto dto) => new OperjParameterEnum
        {
            Id = dto.Id,
            ParameterId = dto.ParameterId,
            Code = dto.Code,
            Label = dto.Label,
            OrderIx = dto.OrderIx,
        };

        public static OperjParameterEnumDto MapToDto(this OperjParameterEnum entity) => new OperjParameterEnumDto
        {
            Id = entity.Id,
            ParameterId = entity.ParameterId,
            Code = entity.Code,
            Label = entity.Label,
            OrderIx = entity.OrderIx,
        };

        /// <summary>
        /// Null parameter values become an empty JSON object, which the OperjRecord parser turns
        /// into an empty dictionary.
        /// </summary>
        public static OperjRecord MapToEntity(this OperjRecordDto dto) => new OperjRecord
        {
            Id = dto.Id,
            TemplateId = dto.TemplateId,
            CreatedTime = dto.CreatedTime,
            EventTime = dto.EventTime,
            CompletedTime = dto.CompletedTime,
            Operator = dto.Operator,
            EquipmentId = dto.EquipmentId,
            SubstationId = dto.SubstationId,
            FinalText = dto.FinalText,
            ParametersValuesJson = dto.ParametersValues ?? "{}",
            Status = dto.Status,
            SupersededById = dto.SupersededById,
        };

        /// <summary>
        /// ParametersValuesJson re-serializes the record's cached dictionary when one exists, so
        /// parameter changes made in memory reach the DTO.
        /// </summary>
        public static OperjRecordDto MapToDto(this OperjRecord entity) => new OperjRecordDto
        {
            Id = entity.Id,
            TemplateId = entity.TemplateId,
            CreatedTime = entity.CreatedTime,
            EventTime = entity.EventTime,
            CompletedTime = entity.CompletedTime,
            Operator = entity.Operator,
            EquipmentId = entity.EquipmentId,
            SubstationId = entity.SubstationId,
            FinalText = entity.FinalText,
            ParametersValues = entity.ParametersValuesJson,
            Status = entity.Status,
            SupersededById = entity.SupersededById,
        };

        /// <summary>
        /// Builds the ordinary DTO and adds the report-only fields. Time is formatted as two-digit
        /// day and month, four-digit year, then 24-hour hours and minutes. ObjectName comes from
        /// ReportObjectName, which joins substation and equipment names when both are set.
        /// </summary>
        public static OperjRecordDto MapToReportDto(this OperjRecord entity)
        {
            var dto = entity.MapToDto();
            dto.Time = entity.CreatedTime.ToString("dd.MM.yyyy HH:mm");
            dto.ObjectName = entity.ReportObjectName;
            return dto;
        }

        /// <summary>
        /// Copies the record into a DTO for a new record: a fresh Guid, the given creation time and
        /// operator, and no completion time. Template, event time, object ids, text, parameter
        /// values, Status and SupersededById are carried over unchanged from the source.
        /// </summary>
        public static OperjRecordDto MapToReplacementDto(this OperjRecord entity, string operatorName, DateTime createdTime)
        {
            var dto = entity.MapToDto();
            dto.Id = Guid.NewGuid();
            dto.CreatedTime = createdTime;
            dto.Operator = operatorName;
            dto.CompletedTime = null;
            return dto;
        }

        /// <summary>
        /// Comment mapping copies all five fields in both directions with no defaults applied.
        /// </summary>
        public static OperjRecordComment MapToEntity(this OperjRecordCommentDto dto) => new OperjRecordComment
        {
            Id = dto.Id,
            RecordId = dto.RecordId,
            CommentText = dto.CommentText,
            Operator = dto.Operator,
            CreatedAt = dto.CreatedAt,
        };

        public static OperjRecordCommentDto MapToDto(this OperjRecordComment entity) => new OperjRecordCommentDto
        {
            Id = entity.Id,
            RecordId = entity.RecordId,
            CommentText = entity.CommentText,
            Operator = entity.Operator,
            CreatedAt = entity.CreatedAt,
        };
    }
}
