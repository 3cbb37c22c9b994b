/*
 * A barcode scanner with a custom overlay inflated from ScanLayout, where the top mask fades out
 * and the button toggles the torch. Platform.Init is called with the given application before the
 * overlay is installed.
 */
using Android.App;
using System;
using Xamarin.Essentials;
using ZXing.Mobile;

namespace Optimum.Library {
	internal class Scanner : MobileBarcodeScanner {
		public Scanner(Application application) {
			var view = Android.Views.LayoutInflater.FromContext(Application.Context).Inflate(Resource.Layout.ScanLayout, null);
			view.FindViewById<Android.Views.View>(Resource.Id.top_mask).StartAnimation(Android.Views.Animations.AnimationUtils.LoadAnimation(Application.Context, Resource.Animation.abc_fade_out));
			Android.Widget.Button button = view.FindViewById<Android.Widget.Button>(Resource.Id.PhoneScanButton);
			button.Text = Resx.Optimum.Library.Scanner.light;
			button.Click += (object s, EventArgs e) => ToggleTorch();

			Platform.Init(application);

			base.CustomOverlay = view;
			UseCustomOverlay = true;
		}
	}
}
