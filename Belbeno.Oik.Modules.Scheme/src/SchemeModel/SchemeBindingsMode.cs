using System.ComponentModel;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	/// <summary>
	/// Готовые режимы биндингов, включая привязку к элементам на схеме и внешним данным
	/// </summary>
	public enum SchemeBindingsMode
	{
		/// <summary>
		/// Description holds each mode's short label; None is 0, so an unset mode reads as None.
		/// </summary>
		[Description("ДОП")]
		None = 0,
		[Description("ИЗМ")]
		Measurement = 1,
		[Description("ОМП")]
		DamageLocation = 2,
		[Description("ТЕХ")]
		TechParam = 3,
		[Description("РЗА")]
		RelayProtection = 4,
		[Description("РЕЖ")]
		Regime = 5,
		[Description("ПЗ")]
		PortableGround = 6,
		All = 7
	}
}
