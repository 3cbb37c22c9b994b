/*
 * Read-only address box that offers one action, which opens the address in a map app through a geo
 * URI. The map query joins the box's own text with the city name and postal code read from
 * companion readers given to the longer constructor, so those readers must hold their values
 * before the action runs.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Net;
using Optimum.Library;

namespace Optimum.Org.Address
{
	/// <summary>
	/// Read-only control for address.
	/// 
	/// It works together with companion controls for postal code and city identity,
	/// which are used to open the address on a map.
	/// </summary>
	internal class Reader : DbTextBox, IActions
	{
		/// <summary>
		/// Performance optimization:
		/// Constructed only once when and if needed.
		/// </summary>
		private List<XAction> actions;

		private PstCode.Reader pstCode;
		private CityId.Reader cityId;

		public Reader(string label) : base(label, "dtAddress", true)
		{
			
		}

		/// <summary>
		/// Both companions are rejected when null because OpenMap reads from each of them.
		/// </summary>
		public Reader(string label, PstCode.Reader pstCode, CityId.Reader cityId)
			: this(label)
		{
			if (pstCode == null)
				throw new ArgumentNullException(nameof(pstCode));

			if (cityId == null)
				throw new ArgumentNullException(nameof(cityId));

			this.pstCode = pstCode;
			this.cityId = cityId;
		}

		public List<XAction> GetActions()
		{
			// The list is built on the first call and reused after that, so every caller gets the
			// same instance.
			if (actions == null)
				actions = new List<XAction>
				{
					new XAction(R.openMap, Resource.Drawable.action_map, OpenMap)
				};

			return actions;
		}

		private void OpenMap()
		{
			if (Tools.HasValue(Value))
			{
				Intent i = new Intent(Intent.ActionView);
				// Example: address "Main St 1", city "Springfield", postal code "12345" gives
				// "geo:0,0?q=Main St 1, Springfield 12345"; with no city the name part is empty.
				i.SetData(Android.Net.Uri.Parse(Tools.Arguments("geo:0,0?q={0}", Value + ", " + (cityId.HasValue ? cityId.Value.Name : "") + " " + pstCode.Value)));
				StartActivity(i);
			}
		}
	}
}
