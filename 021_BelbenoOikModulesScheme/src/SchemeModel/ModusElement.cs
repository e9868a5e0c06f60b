namespace Belbeno.Oik.Modules.Scheme.SchemeModel
{
	/// <summary>
	/// The element type numbers the scene's element factory switches on (a TOB's type). The numbers are
	/// the ones stored in scheme files, taken from <see cref="Modus.Element"/>: the older parser
	/// (Models/Parser.cs) switches on that enum with its cases in the same order and creating the same
	/// classes as <see cref="Scene.CreateElementFromTypeAndSubtype"/>, which names them anew (Booster is
	/// Transformer here, Transformer is Switch2Line, Fork is ForkBus...). Where one older case lists
	/// several numbers for several new names, they are paired in their order.
	/// The sources give no number for the types the older parser did not know (marked below). They
	/// stand at 1000 and up, past every known number, so that no number read from a scheme is taken
	/// for one of them; a scheme element of such a type is skipped as an unknown type.
	/// </summary>
	public enum ModusElement : ushort
	{
		Line = 1,
		Arrow = 2,
		Rectangle = 3,
		Circle = 4,
		Text = 5,
		// Modus.Element.Booster
		Transformer = 6,
		Point = 7,
		NonIntersection = 14,
		Label = 17,
		Junction = 21,
		AirLine = 22,
		CableLine = 23,
		BusBar = 24,
		// Modus.Element.Fork
		ForkBus = 26,
		// Modus.Element.Link
		LinkBetweenSchemes = 28,
		OvervoltageSuppressor = 29,
		Earthing = 31,
		// Modus.Element.Muft
		MuftEnd = 32,
		Coil = 33,
		CurrentTransformer = 34,
		Discharger = 35,
		// Modus.Element.OldGenerator (same subtypes: generator, compensator, capacitor bank)
		Spc = 36,
		Reactance = 37,
		Motor = 39,
		Breaker = 41,
		LoadBreaker = 42,
		DrawoutBreaker = 43,
		// Modus.Element.OldDisconnector and OldDisconnector2 (same subtypes: disconnector, separator,
		// short-circuitor)
		Disconnector = 45,
		Disconnector2 = 46,
		// Modus.Element.Transformer
		Switch2Line = 47,
		DrawoutDisconnector = 49,
		DrawoutSeparator = 50,
		Chassis = 51,
		DrawoutContact = 52,
		GroundDisconnector = 54,
		VoltageTransformer = 55,
		// Modus.Element.Board and Automation
		Board = 102,
		GraphicBoard = 103,
		Lamp = 106,
		// Modus.Element.DigitalDevice and DigitalDevice2
		Indicator = 133,
		CompactIndicator = 134,
		// Modus.Element.Bearing
		TimeInterval = 146,
		// Modus.Element.DrawoutFuse
		DrawoutNeutral = 154,
		// Modus.Element.Disconnector
		OperativeSwitch = 162,
		// Modus.Element.ShortCircuitorWithoutEarth, Separator and MoldedCircuitBreaker (all three make a
		// separator; paired in order)
		MasterDispatchSwitch = 163,
		InternalPhones = 164,
		Switch2Value = 399,
		// Modus.Element.OvervoltageSuppressorWithEarthing
		DischargerUnit = 168,
		// Modus.Element.TransformerUncommon
		Switch3Ends = 169,
		// Modus.Element.CapacitorBank
		Battery = 172,
		// Modus.Element.Generator
		SpcUnit = 173,
		// Modus.Element.Compensator
		SpcGenerator = 174,
		// Modus.Element.Fuse
		GroundInterlockedFusePart = 203,
		Pump = 263,
		// Modus.Element.Shutter
		PipeGate = 270,
		// Modus.Element.Valve
		PipeHeatVentValve = 289,
		Container = 310,
		// Modus.Element.Table
		GraphicTable = 313,
		// Modus.Element.Ktp (same subtypes: Ktp, Mtp, Ktp1, Rp)
		SwitchOilGodet = 385,
		// Modus.Element.Ztp
		OilTransformGodet = 386,
		Capacitor = 388,
		Filter = 389,
		// Modus.Element.ReactanceShunting
		ShuntingReactor = 397,
		// Modus.Element.ShortCircuitor
		ShortCircuiter = 398,

		// Number not known from the sources (see the summary).
		Arc = 1000,
		BitmapFile,
		Pixmap,
		Fastening,
		PipeLine,
		CommunicationLine,
		DoublePoleSwitch,
		DispatcherRelation,
		Blinker,
		Handle,
		Button,
		FuseSwitch,
		PipeValve,
		UnionPipe,
		Substation,
	}
}
