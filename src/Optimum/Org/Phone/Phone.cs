/*
 * Normalizes and displays phone numbers. Editor runs Format after base validation when Validate is
 * set, and offers SMS and call actions built lazily from its constructor flags. Format strips
 * separators, turns national, international-access and country-code prefixes into a leading "+"
 * form using cached codes from Settings, then re-spaces the digits by the longest matching
 * SpacingFormats prefix, failing on too few or too many digits. NoActionReader is a read-only box
 * with no actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Optimum;
using Optimum.Library;

namespace Optimum.Org.Phone
{
	class Editor : DbTextBox, IActions
	{
		private List<XAction> actions;
		private bool call;
		private bool sendSms;

		public Editor(string label, bool showCallButton, bool showSendSmsButton, bool readOnly = false, bool redValue = false)
			: base(label, "dtPhone", readOnly)
		{
			// At least one action must be enabled; NoActionReader covers display without buttons.
			if (!showCallButton && !showSendSmsButton) throw new ArgumentException("!call && !sendSms");

			this.call = showCallButton;
			this.sendSms = showSendSmsButton;
			Validate = true;
			Notable = redValue;
		}

		public override void ValidateValue()
		{
			base.ValidateValue();
			// Format throws on malformed numbers; with Validate false the text passes through
			// unformatted.
			if (Validate) Value = Format(Value);
		}

		public List<XAction> GetActions()
		{
			if (actions == null)
			{
				actions = new List<XAction>();
				// SMS is listed before call.
				if (sendSms) actions.Add(new XAction(R.sendSms, Optimum.Resource.Drawable.x32_cellphone_message, SendSms));
				if (call) actions.Add(new XAction(R.call, Optimum.Resource.Drawable.x32_callTransfer, Call));
			}
			return actions;
		}

		void SendSms()
		{
			if (HasValue) Mbl.PhoneService.SendSms(Activity, Value);
		}

		void Call()
		{
			if (HasValue) Mbl.PhoneService.Call(Activity, Value);
		}

		public bool Validate { get; set; }

		/// <summary>
		/// Keys are prefixes of the space-free number; each X takes one character, the "+"
		/// included, and each space is inserted as is.
		/// </summary>
		public static readonly Dictionary<string, string> SpacingFormats = new Dictionary<string, string>()
		{
			{ "+37037", "XXXX XX XXXXXX" },
			{ "+37041", "XXXX XX XXXXXX" },
			{ "+37045", "XXXX XX XXXXXX" },
			{ "+370450", "XXXX XXX XXXXX" },
			{ "+370451", "XXXX XXX XXXXX" },
			{ "+370458", "XXXX XXX XXXXX" },
			{ "+370459", "XXXX XXX XXXXX" },
			{ "+37046", "XXXX XX XXXXXX" },
			{ "+370460", "XXXX XXX XXXXX" },
			{ "+370469", "XXXX XXX XXXXX" },
			{ "+3705", "XXXX X XXXXXXX" },
			{ "+370528", "XXXX XXX XXXXX" },
			{ "+370", "XXXX XXX XXXXX" }
		};

		public static string Format(string phone)
		{
			if (Tools.HasValue(phone))
			{
				// Dashes and parentheses become spaces, runs of spaces collapse and a space after
				// "+" is dropped; the regex then silently removes every character other than
				// digits, spaces and "+".
				phone = phone.Trim();
				while (phone.Contains("-")) phone = phone.Replace("-", " ");
				while (phone.Contains("(")) phone = phone.Replace("(", " ");
				while (phone.Contains(")")) phone = phone.Replace(")", " ");
				while (phone.Contains("  ")) phone = phone.Replace("  ", " ");
				while (phone.Contains("+ ")) phone = phone.Replace("+ ", "+");
				phone = Regex.Replace(phone, @"[^0-9 \+]", string.Empty);
				if (!Tools.HasValue(phone)) return null;
				// "+" may appear only first; "+1+2" fails here.
				if (phone.Substring(1).Contains("+")) throw new Exception(Tools.Arguments(R.x0_can_be_used_only_at_the_beginning_of_phone_number, "+"));
				if (!phone.StartsWith("+")
					&& !phone.StartsWith(Settings.CacheIntAcsCode)
					&& !phone.StartsWith(Settings.CacheNtnAcsCode)
					&& !phone.StartsWith(Settings.CacheIntCntCode)) throw new Exception(Tools.Arguments(R.xPhone_number_does_not_start_with_0_nor_1_nor_2_nor_3, "+", Settings.CacheIntAcsCode, Settings.CacheNtnAcsCode, Settings.CacheIntCntCode));
				// A national prefix or bare country code becomes "+" plus country code plus a
				// space; an international access prefix is just replaced by "+". Trailing spaces
				// are trimmed, so a bare prefix leaves only "+" or "+" plus country code.
				if (phone.StartsWith(Settings.CacheNtnAcsCode)) phone = ("+" + Settings.CacheIntCntCode + " " + phone.Substring(Settings.CacheNtnAcsCode.Length).TrimStart()).TrimEnd();
				if (phone.StartsWith(Settings.CacheIntCntCode)) phone = ("+" + Settings.CacheIntCntCode + " " + phone.Substring(Settings.CacheIntCntCode.Length).TrimStart()).TrimEnd();
				if (phone.StartsWith(Settings.CacheIntAcsCode)) phone = "+" + phone.Substring(Settings.CacheIntAcsCode.Length).TrimStart();
				// Must precede the next step: a value equal to "+" plus country code would make
				// its one-character Substring run past the end.
				if (phone == "+" || phone == "+" + Settings.CacheIntCntCode) throw new Exception(Tools.Arguments(R.xPhone_can_not_be_0_or_1, "+", "+" + Settings.CacheIntCntCode));
				if (phone.StartsWith("+" + Settings.CacheIntCntCode) && phone.Substring(("+" + Settings.CacheIntCntCode).Length, 1) != " ") phone = "+" + Settings.CacheIntCntCode + " " + phone.Substring(("+" + Settings.CacheIntCntCode).Length);
				string phoneWithoutSpaces = phone.Replace(" ", string.Empty);
				// Longest matching key wins. Example: "+37052123456" matches "+370" and "+3705";
				// "+3705" gives "XXXX X XXXXXXX", producing "+370 5 2123456". A number matching no
				// key keeps its normalized spacing.
				string format = SpacingFormats.Keys.Where(x => phoneWithoutSpaces.StartsWith(x)).OrderByDescending(x => x.Length).FirstOrDefault();
				if (format != null)
				{
					phone = string.Empty;
					string phoneSpacingChars = SpacingFormats[format];
					int j = 0;
					for (int i = 0; i < phoneSpacingChars.Length; i++)
						if (phoneSpacingChars[i] != ' ')
						{
							// Digits ran out before the pattern was filled.
							if (j == phoneWithoutSpaces.Length) throw new Exception(R.xPhone_number_contains_too_few_numbers);
							phone += phoneWithoutSpaces[j++];
						}
						else phone += " ";
					// Digits remain after the pattern was filled.
					if (j < phoneWithoutSpaces.Length) throw new Exception(R.xPhone_number_contains_too_many_numbers);
				}
			}
			else phone = null;
			return phone;
		}
	}

	/// <summary>
	/// Not an Editor, so it neither applies Format through Editor.ValidateValue nor exposes
	/// actions.
	/// </summary>
	class NoActionReader : DbTextBox
	{
		public NoActionReader(string label) : base(label, "dtPhone", true) { }
	}
}
