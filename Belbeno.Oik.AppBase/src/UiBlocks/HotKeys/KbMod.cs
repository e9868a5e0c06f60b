/*
 * Combinable keyboard modifier bits, where CtrlShift is Ctrl | Shift, value 6.
 */
using System;

namespace AppBaseNs.UiBlocks.HotKeys
{
	[Flags]
	public enum KbMod
	{
		None = 0,
		Alt = 1,
		Ctrl = 2,
		Shift = 4,
		Windows = 8,
		CtrlShift = Ctrl | Shift
	}
}
