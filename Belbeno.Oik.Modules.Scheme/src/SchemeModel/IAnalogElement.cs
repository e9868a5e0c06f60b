/*
 * Scheme element exposing main text, with text refresh and SkiaSharp color update.
 */
using System;
using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	public interface IAnalogElement
	{
		String MainText { get; }
		void UpdateText();
		void UpdateColorIfChanged(SKColor newColor);
	}
}
