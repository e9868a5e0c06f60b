using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Webadmin.Shared;

/// <summary>
///     Layout that releases its resources when disposed.
/// </summary>
public abstract class OikLayout : LayoutComponentBase, IDisposable
{
	/// <inheritdoc />
	public virtual void Dispose()
	{
		Dispose(true);
		// No finalizer is declared here, so this only stops a derived finalizer from running
		// twice.
		GC.SuppressFinalize(this);
	}

	/// <summary>
	///     Dispose of owned unmanaged and managed resources.
	/// </summary>
	/// <param name="disposing">If it is called from <see cref="Dispose()" />.</param>
	protected abstract void Dispose(bool disposing);
}
