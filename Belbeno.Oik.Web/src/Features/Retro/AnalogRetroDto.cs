using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Retro;
public class AnalogRetroDto
{
    /// <summary>
    /// Short JSON names keep long retro series small on the wire; clients read them by these keys.
    /// </summary>
    [JsonProperty("v")]
    public float Value { get; init; }
    
    [JsonProperty("t")]
    public DateTime? Time { get; init; }
    
    /// <summary>
    /// Является ли значение ненадёжным (например, получено при помощи перекодирования)
    /// </summary>
    [JsonProperty("isU", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool IsUnreliable { get; init; }
}
