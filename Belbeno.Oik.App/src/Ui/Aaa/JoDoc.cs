/*
 * A MEF-created document, one instance per import, that fills its settings with fixed sample order
 * data, picks up the shared infrastructure once imports are satisfied, and binds to one JoView
 * that it notifies on load and returns from GetView.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppNs.Ca;
using System;
using System.ComponentModel.Composition;

namespace AppNs.Ui.Aaa
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[RegularDocument(DocumentType = typeof(JoDoc), FactoryId = FId, FactoryName = "John Trash")]
	[ViewType(typeof(JoView))]
	public class JoDoc : Document, IPartImportsSatisfiedNotification
	{
		const string FId = "JoDoc";
		
		public JoDoc() : base() {
			MySettings = new MySettings() {
				OrderDate = new DateTime(1996, 7, 5),
				ShippedDate = new DateTime(1996, 8, 16),
				ShipAddress = "Luisenstr. 48",
				ShipCountry = "Germany",
				ShipName = "Toms Spezialitäten",
				ShipPostalCode = "44087",
				Employee = new Employee() {
					FirstName = "Nancy",
					LastName = "Davolio",
					Title = "Sales Representative",
					HomePhone = "(206) 555-9857",
					Department = new Department {
						Country = "USA",
						ID = 1 
					}
				 }
			};
		}

		public MySettings MySettings { get; }

		public IInfrastructure Infr { get; private set; }
		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			// Infr stays null until MEF calls this.
			Infr = MyInfrastructure.Instance;
		}

		protected JoView View { get; private set; }
		protected override void OnViewAttached(object view, object context)
		{
			// Attaching a different view after one is set is rejected, but the same instance may
			// reattach.
			if (View != null && view != View)
				throw new SystemException("ERROR");
			// A null view casts to null and fails the next check, while a view that is not a
			// JoView throws here.
			View = (JoView)view;
			ArgumentNullException.ThrowIfNull(View, nameof(View));
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			// Needs OnViewAttached to have run first, or View is null here.
			View.OnModelLoaded(this);
		}

		public override object GetView(object context = null)
		{
			// Null until a view is attached, and context is ignored.
			return View;
		}
	}
}
