/*
 * E-mail box that checks its text against a pattern for a list of addresses, splits that text into
 * single addresses, and offers a send action that opens a mailto URI. The read-only variant reuses
 * all of this with editing turned off.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Net;
using Optimum.Library;

namespace Optimum.Org.EMails
{
	/// <summary>
	/// Editor control for e-mails.
	/// 
	/// The value holds one or more e-mail addresses separated by "; ",
	/// stored in database column dtEMail.
	/// </summary>
	internal class Editor : DbTextBox, IActions
	{
		/// <summary>
		/// The exact two-character separator must match the one the validation pattern expects.
		/// </summary>
		private static string[] Separators = new string[] { "; " };
		private static Regex regex = new Regex(
			@"\A[A-Za-z0-9\.\-\+_]+@[A-Za-z0-9\.\-_]+\.[a-z]{2,}(; [A-Za-z0-9\.\-\+_]+@[A-Za-z0-9\.\-_]+\.[a-z]{2,})*\Z");

		// performance optimization: only constructed once when/if needed
		private List<XAction> actions;

		public Editor(string label, bool readOnly) : base(label, "dtEMail", readOnly) { }

		public override void ValidateValue()
		{
			base.ValidateValue();
			// Base validation runs first, and the pattern is checked only when there is a value.
			if (HasValue && !regex.IsMatch(Value))
				throw new Exception(R.xSpecified_emails_are_invalid_or_separated_incorrectly);
		}

		public List<XAction> GetActions()
		{
			if (actions == null)
				actions = new List<XAction>
				{
					new XAction(R.send, Resource.Drawable.action_send, Send)
				};

			return actions;
		}

		private void Send()
		{
			if (Tools.HasValue(Value))
			{
				Intent i = new Intent(Intent.ActionView);
				// The whole text, separators included, goes into the mailto URI.
				i.SetData(Android.Net.Uri.Parse(Tools.Arguments("mailto:{0}", Value)));
				StartActivity(i);
			}
		}
		public List<string> Values
		{
			get
			{
				// With no value an empty list is returned, never null.
				List<string> result = new List<string>();

				if (HasValue)
					result.AddRange(Value.Split(Separators, StringSplitOptions.None));

				return result;
			}
		}
	}

	/// <summary>
	/// Read-only control for e-mails.
	/// </summary>
	internal class Reader : Editor
	{
		public Reader(string label) : base(label, true) { }
	}

}
