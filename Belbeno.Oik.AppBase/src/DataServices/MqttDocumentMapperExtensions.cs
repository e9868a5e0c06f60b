/*
 * Converts a DocumentDto into one of three MQTT transfer objects; each extension method copies the
 * same three fields, Id, DocType and Name, into a new instance.
 */
namespace AppBaseNs.DataServices
{
	static internal class MqttDocumentMapperExtensions
	{
		public static Belbeno.Oik.Tm.Dto.MqttDocumentDto MapToMqttDto(this DocumentDto src)
		{
			// DocType is cast to int, so the MQTT object carries its numeric value rather than a
			// name.
			return new Belbeno.Oik.Tm.Dto.MqttDocumentDto()
			{
                Id = src.Id,
                DocType = (int)src.DocType,
                Name = src.Name
			};
		}

		public static Belbeno.Oik.Tm.Dto.MqttDocumentWithNewNameDto MapToMqttWithNewNameDto(this DocumentDto src)
		{
			return new Belbeno.Oik.Tm.Dto.MqttDocumentWithNewNameDto()
			{
                Id = src.Id,
				DocType = (int)src.DocType,
				Name = src.Name
			};
		}

		public static Belbeno.Oik.Tm.Dto.MqttDocumentWithTagDto MapToMqttWithTagDto(this DocumentDto src)
		{
			return new Belbeno.Oik.Tm.Dto.MqttDocumentWithTagDto()
			{
                Id = src.Id,
				DocType = (int)src.DocType,
				Name = src.Name
			};
		}
	}
}
