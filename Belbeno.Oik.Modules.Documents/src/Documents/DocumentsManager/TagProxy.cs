/*
 * Base wrapper shared by the auto and custom tag proxies, holding the owning manager, the tag
 * data, a usage counter and a filter-selection flag. Equality and hashing use only the tag's Id,
 * so an auto proxy and a custom proxy over tags with the same Id are equal.
 */
using Belbeno.Oik.Modules.Documents.Data;
using Tin.Core;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
	internal abstract class TagProxy : LightModel
	{
		public DocumentsManagerViewModel Owner { get; }
		public Tag Data { get; }

		private int _popularity;
		public int Popularity
		{
			get => _popularity;
			private set
			{
				if (_popularity == value)
				{
					return;
				}

				_popularity = value;
				OnPropertyChanged();
			}
		}

		private bool _canSelectForFilter;
		public bool CanSelectForFilter
		{
			get => _canSelectForFilter;
			set
			{
				if (_canSelectForFilter == value)
				{
					return;
				}

				_canSelectForFilter = value;
				OnPropertyChanged();
			}
		}

		protected TagProxy(DocumentsManagerViewModel owner, Tag tag)
		{
			Owner = owner;
			Data = tag;
		}

		#region Equatable

		public override int GetHashCode() => Data.Id.GetHashCode();

		public override bool Equals(object obj) => obj as TagProxy is {} other && Equals(other);

		public bool Equals(TagProxy other) => Data.Id == other?.Data.Id;

		#endregion

		public void IncreasePopularity()
		{
			Popularity++;
		}

		public void DecreasePopularity()
		{
			// The counter is floored at 1: from 1 it drops to 0 and is reset to 1, and from its
			// initial 0 it also ends at 1.
			Popularity--;
			if (Popularity < 1)
			{
				Popularity = 1;
			}
		}
	}
}
