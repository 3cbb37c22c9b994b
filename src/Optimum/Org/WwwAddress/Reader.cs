using System.Collections.Generic;
using Android.Content;
using Android.Net;
using Optimum.Library;

namespace Optimum.Org.WwwAddress
{
	class Reader: DbTextBox, IActions
	{
        private List<Library.XAction> actions;

        public Reader(string label)
            : base(label, "dtWwwAddress")
		{
		}

        public List<XAction> GetActions()
        {
            // The action list is built on the first request, and the same list is returned after
            // that.
            if (actions == null) actions = new List<Library.XAction>()
            {
                new Library.XAction(R.open, Resource.Drawable.ActionBar_Link, OpenUrl)
            };
            return actions;
        }

        private void OpenUrl()
        {
            if (this.Value.HasValue())
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(Tools.Arguments("http://{0}", this.Value)));
                StartActivity(intent);
            }
        }
	}
}
