/*
 * Provides an e-mail text box whose value is normalized by Format after base validation, plus a
 * send action that opens a mailto: view intent for the current value. Format trims, lowercases the
 * text after the last dot and rejects anything the pattern refuses; Reader is the read-only
 * variant.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

using Optimum;
using Optimum.Library;

namespace Optimum.Org.EMail
{
	class Editor : DbTextBox, IActions
	{
		private List<XAction> actions;
		private static Regex regex = new Regex(@"\A[A-Za-z0-9\.\-\+_]+@[A-Za-z0-9\.\-_]+\.[a-z]{2,}\Z");

		public Editor(string label, bool readOnly)
			: base(label, "dtEMail", readOnly)
		{
		}

		public override void ValidateValue()
		{
			base.ValidateValue();
			Value = Format(Value);
		}

		public List<XAction> GetActions()
		{
			// Built once on first request, then the same list is returned.
			if (actions == null) actions = new List<XAction>() { new XAction(R.send, Optimum.Resource.Drawable.x32_envelope_send, Send) };
			return actions;
		}

		void Send()
		{
			if (Value.HasValue())
			{
				var intent = new Intent(Intent.ActionView);
				intent.SetData(Android.Net.Uri.Parse(Tools.Arguments("mailto:{0}", Value)));
				StartActivity(intent);
			}
		}

		public static string Format(string eMail)
		{
			if (Tools.HasValue(eMail))
			{
				eMail = eMail.Trim();
				var i = eMail.LastIndexOf('.');
				if (i >= 0) eMail = eMail.Substring(0, i) + eMail.Substring(i).ToLower();
				if (!regex.IsMatch(eMail)) throw new Exception(R.xSpecified_email_is_invalid);
			}
			else eMail = null;
			return eMail;
		}
	}

	class Reader : Editor
	{
		public Reader(string label) : base(label, true) { }
	}
}
