using AppBaseNs.Interfaces;

using Caliburn.Micro;


namespace AppBaseNs.UiServices
{
	public abstract class InnerScreenLight2 : ViewAware
	{
		protected IInfrastructure Infr { get; }

		/// <summary>
		/// Resolves the infrastructure service from the Caliburn.Micro container when none is
		/// passed in.
		/// </summary>
		protected InnerScreenLight2() : this(IoC.Get<IInfrastructure>())
		{ }

		protected InnerScreenLight2(IInfrastructure infr)
		{
			Infr = infr;
		}

		#region Dispose

		public bool InDisposing { get; protected set; }

		/// <summary>
		/// Этот метод всегда нужно вызывать строго при закрытии-уничтожении окна.
		/// </summary>
		public void FinalDispose()
		{
			InDisposing = true;
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs only if FinalDispose was never called; managed resources are then left alone.
		/// </summary>
		~InnerScreenLight2()
		{
			// Finalizer calls Dispose(false)
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Free any unmanaged objects here.
			ReleaseUnmanagedResources();
			if(disposing)
			{	// Free any other managed objects here.
				ReleaseManagedResources();
			}
		}

		protected virtual void ReleaseManagedResources()
		{ }

		protected virtual void ReleaseUnmanagedResources()
		{ }
		#endregion
	}
}
