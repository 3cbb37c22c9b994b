/*
 * Shows a street address as read-only text with the postal code and city name of two companion
 * readers appended, and offers one map action for it. OnViewCreated and the Value setter build the
 * same display string, so the text is right whether the value arrives before or after the view
 * exists.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Optimum.Library;
using Optimum.Library.Managements;
using System;
using System.Collections.Generic;

namespace daltanix.Org.Address
{
	class Reader : Optimum.Notes.Reader, IActions
	{
		private List<XAction> actions;
		private Optimum.Org.PstCode.Reader pstCode;
		private Optimum.Org.CityId.Reader cityId;

		public Reader(string label)
			: base(label)
		{
		}

		public Reader(string label, Optimum.Org.PstCode.Reader pstCode, Optimum.Org.CityId.Reader cityId)
			: this(label)
		{
			// Both companion readers are required; the display and map code read them without null
			// checks.
			if (pstCode == null)
				throw new ArgumentNullException("pstCode");
			if (cityId == null)
				throw new ArgumentNullException("cityId");
			this.pstCode = pstCode;
			this.cityId = cityId;
		}

		public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
		{
			try
			{
				base.OnViewCreated(view, savedInstanceState);
				// Example: "Main 1" with code "12345" and city "Town" gives "Main 1, 12345 Town";
				// with neither set, only "Main 1" shows.
				if (Tools.HasValue(Value))
					Box.Text = Value + ((pstCode.HasValue || cityId.HasValue) ? "," + (pstCode.HasValue ? " " + pstCode.Value : "") + (cityId.HasValue ? " " + cityId.Value.Name : "") : "");
				else
					Box.Text = string.Empty;
			}
			catch (Exception exception)
			{
				Messaging.ShowError(exception);
			}
		}

		/// <summary>
		/// Declared with new, so assignments through a base-typed reference skip this formatting.
		/// </summary>
		public new string Value
		{
			get { return base.Value; }

			set
			{
				value = Tools.ToStr(value);
				if (value != base.Value)
				{
					if (Box != null)
						if (Tools.HasValue(value))
							Box.Text = value + ((pstCode.HasValue || cityId.HasValue) ? "," + (pstCode.HasValue ? " " + pstCode.Value : "") + (cityId.HasValue ? " " + cityId.Value.Name : "") : "");
						else
							Box.Text = string.Empty;
					base.Value = value;
					if (ValueChanged != null)
						ValueChanged(this, new EventArgs());
				}
			}
		}

		public List<XAction> GetActions()
		{
			if (actions == null)
				actions = new List<XAction>
				{
					new XAction("Žemėlapio atidarymas", Optimum.Resource.Drawable.Map, OpenMap)
				};
			return actions;
		}

		private void OpenMap()
		{
			if (Tools.HasValue(Value))
			{
				Intent intent = new Intent(Intent.ActionView);
				// Here the city comes before the code and the comma is always added, e.g. "Main 1,
				// Town 12345".
				intent.SetData(Android.Net.Uri.Parse(Tools.Arguments("geo:0,0?q={0}", Value + "," + (cityId.HasValue ? " " + cityId.Value.Name : "") + (pstCode.HasValue ? " " + pstCode.Value : ""))));
				StartActivity(intent);
			}
		}
	}
}
