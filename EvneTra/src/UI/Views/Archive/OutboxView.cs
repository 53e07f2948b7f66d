/*
 * A variant of ArchiveView for the outbox. It always shows the outbox title and lists the
 * service's OutboxList instead of the archive, sorted by capture time rather than send time.
 */
using EvneTra.Archive;
using Xamarin.Forms;
using System.Linq;
using EvneTra.SystemBase;

namespace EvneTra.UI.Views.Archive
{
	internal class OutboxView : ArchiveView
	{
		public OutboxView()
			: base(true)
		{
			CanPerformAction = true;
		}

		public override View TitleView
		{
			get
			{
				return TitleViews.OutboxTitle;
			}
		}

		internal override void UpdateList(string typeName)
		{
			if (typeName != null && SAContentPage.Instance.CurrentView == this)
			{
				currentType = typeName;
				var type = DocTypeMap.GetKey(typeName.ToString());
                // Filters in the same way as the base, with Alle meaning unfiltered. Items are
                // ordered newest CapturedAt first.
                var list = type == EvneTra.Capture.DocumentType.Alle ? ars.OutboxList : ars.OutboxList.Where(x => x.DocType == type);
				this.list.ItemsSource = null;
				this.list.ItemsSource = list.OrderByDescending(x => x.CapturedAt);
			}
		}
	}
}
