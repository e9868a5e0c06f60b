namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.UiProfiles;

/// <summary>
/// Профиль окружения.
/// </summary>
public class UiProfileItem
{
	#region Properties

	/// <summary>
	/// ИД профиля.
	/// </summary>
	public int Id { get; init; }

	/// <summary>
	/// Наименование профиля.
	/// </summary>
	public string? Name { get; init; }

	/// <summary>
	/// Список параметров восстанавливаемое программой чтоб вернуть своё состояние.
	/// </summary>
	public string? Xml1 { get; init; }

	#endregion
}
