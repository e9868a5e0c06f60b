/*
 * Holds two offsets and a flag; Offset yields Offset1 when UseOffset1 is true, otherwise Offset2.
 */
using System.Windows;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;

namespace AppBaseNs.ShellServices
{
	public struct OffsetPair
	{
		public bool UseOffset1;
		public double Offset1;
		public double Offset2;

		public double Offset
		{
			get { return this.UseOffset1 ? this.Offset1 : this.Offset2; }
		}
	}
	
}
