using System;

namespace AppBaseNs.TmServices
{
	/// <summary>
	/// Note tag that can be chosen for an event or action note.
	/// </summary>
	public  class  TmEventTag
	{
		public Guid      Id      { get; set; }
		public string    Name    { get; set; }
		public int       OrderIx { get; set; }

		/// <summary>
		/// Название отображается в ComboBox
		/// </summary>
		public override string ToString() => Name;
	}
}
