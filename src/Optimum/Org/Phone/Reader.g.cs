namespace Optimum.Org.Phone
{
	class Reader : Editor
	{
		public Reader(string label, bool wnd, bool sms = false) : base(label, wnd, sms, true) { }
	}
}
