/*
 * Video document set up with chained SetOwner and SetInput calls that each return the document. It
 * then receives the loaded video size or a video error.
 */
using System;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
	public interface ISchemeVideo : IDocument
	{
		ISchemeVideo SetOwner(ISchemeSvgCimDocument owner);
		ISchemeVideo SetInput(string name, string uri);
		void NotifyOfVideoError(Exception ex);
		void NotifyOfVideoLoaded(int videoWidth, int videoHeight);
	}
}
