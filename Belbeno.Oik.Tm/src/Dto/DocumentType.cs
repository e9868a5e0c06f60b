namespace Belbeno.Oik.Tm.Dto
{
    /// <summary>
    /// Тип документа: число в MqttDocumentDto.DocType (значения клиента).
    /// </summary>
    public enum DocumentType
    {
        Undefined = 0,
        Scheme = 1,
    }
}
