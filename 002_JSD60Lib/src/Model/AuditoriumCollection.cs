using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Text.RegularExpressions;
namespace JSD60Lib.Model
{
    /// <summary>
    /// The list of auditoriums; CreateDefault adds the common area first, then one screen.
    /// </summary>
    public class AuditoriumCollection : ObservableCollection<Auditorium>, ICloneable
	{
		[NonSerialized]
		private ListCollectionView _defaultView;
		public AuditoriumCollection()
			: base()
		{
			_defaultView = CollectionViewSource.GetDefaultView(this) as ListCollectionView;
		}
		// this is called before anything else
		public void CreateDefault(Group overviewGroup)
		{
			//Common Area
			this.Add(Auditorium.CreateOverview(overviewGroup));

			//Screen 1
			this.Add(new Auditorium("Screen 1", null));
		}

		public object Clone()
		{
			// Each auditorium is cloned, and the copy keeps its own view of its own items.
			var clone = new AuditoriumCollection();
			foreach (var a in this)
				clone.Add(a.Clone() as Auditorium);

			clone.DefaultView = CollectionViewSource.GetDefaultView(clone) as ListCollectionView;
			return clone;
		}

		public ListCollectionView DefaultView
		{
			get { return _defaultView; }
			internal set
			{
				if (value != _defaultView)
				{
					_defaultView = value;
				}
			}
		}
	}
}
