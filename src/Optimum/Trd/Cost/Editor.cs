/*
 * Amount editor whose value is quantity times unit cost and whose measure follows the unit-cost
 * editor. Handlers on both source editors keep these current. The constructor also runs both
 * handlers once, so the starting value is set before any change event fires.
 */
using System;
using Optimum.Library;

namespace Optimum.Trd.Cost
{
	internal class Editor : Ldg.Amount.Editor
	{
		private Quantity.Editor quantity;
		private UntCost.Editor untCost;

		public Editor(string label, Quantity.Editor quantity, UntCost.Editor untCost) : base(label, true)
		{
			// Checked before subscribing, so a null source fails at once.
			this.quantity = quantity ?? throw new ArgumentNullException(nameof(quantity));
			this.untCost = untCost ?? throw new ArgumentNullException(nameof(untCost));

			Notable = true;

			quantity.ValueChanged += new EventHandler(UpdateValue);
			untCost.ValueChanged += new EventHandler(UpdateValue);
			untCost.MeasureChanged += new EventHandler(UpdateMeasure);

			UpdateValue(this, new EventArgs());
			UpdateMeasure(this, new EventArgs());
		}

		private void UpdateValue(object sender, EventArgs e)
		{
			try
			{
				decimal? q = quantity.Value;
				decimal? c = untCost.Value;

				// For example, q = 3 and c = 2.50 give 7.50; if either value is null, the result
				// is null.
				Value = (q.HasValue && c.HasValue) ? (decimal?)(q * c) : (decimal?)null;
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		private void UpdateMeasure(object sender, EventArgs e)
		{
			try
			{
				Measure = untCost.Measure;
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}
	}
}
