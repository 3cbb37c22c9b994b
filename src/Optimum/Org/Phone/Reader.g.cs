namespace Optimum.Org.Phone
{
	class Reader : Editor
	{
		public Reader(string label, bool call, bool sendSms) : base(label, call, sendSms, true) { }
	}
}
