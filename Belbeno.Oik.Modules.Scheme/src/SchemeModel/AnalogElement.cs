using SkiaSharp;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	/// <summary>
	/// An element whose main text shows the value of its measurement or integral (Text), coloured by
	/// the value's state: unreliable first, then alarm level 4, then level 3, else the default colour.
	/// </summary>
	public abstract class AnalogElement : Element, IAnalogElement, IResizableElement
	{
		public string MainText { get; set; }

		public abstract void UpdateText();

		public abstract void Resize();

		/// <summary>
		/// The size depends on the text, so a new text is measured again; the same text changes nothing.
		/// </summary>
		protected void UpdateTextIfChanged(string text)
		{
			if (MainText == text)
				return;

			MainText = text;
			Resize();
		}

		/// <summary>
		/// The text is laid out with the colour, so a new colour is laid out again.
		/// </summary>
		public void UpdateColorIfChanged(SKColor newColor)
		{
			if (Color == newColor)
				return;

			Color = newColor;
			Resize();
		}

		protected void UpdateColorBasedOnAnalog()
		{
			if (MainTmAnalog.IsUnreliable)
				UpdateColorIfChanged(Draw.ColorAnalogIsUnreliable);
			else if (MainTmAnalog.IsAlarmLevel4)
				UpdateColorIfChanged(Draw.ColorAnalogIsAlarm);
			else if (MainTmAnalog.IsAlarmLevel3)
				UpdateColorIfChanged(Draw.ColorAnalogIsWarning);
			else
				UpdateColorIfChanged(ColorDefault);
		}

		protected void UpdateColorBasedOnAccum()
		{
			UpdateColorIfChanged(MainTmAccum.IsUnreliable ? Draw.ColorAnalogIsUnreliable : ColorDefault);
		}
	}
}
