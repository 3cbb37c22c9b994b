// Stand-in for ZXing.Net.Mobile's camera scanner: the camera sees the images the host hands it, and the
// scanner decodes them with ZXing.Net; with no image handed, the user backs out of the camera.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using ZXing.Common;

namespace ZXing.Mobile
{
    public partial class MobileBarcodeScanningOptions
    {
        public bool? PureBarcode { get; set; }
    }

    public partial class MobileBarcodeScanner
    {
        /// <summary>What the app asked of the camera: the scanner, its options (null: none) and the image seen.</summary>
        public partial class Request
        {
            public MobileBarcodeScanner Scanner { get; init; }
            public MobileBarcodeScanningOptions Options { get; init; }
            public object Image { get; init; }
            public Result Result { get; set; }
        }

        /// <summary>Host: the images the camera sees at the next scans, in order (a PNG file path or a Bitmap).</summary>
        public static Queue<object> CameraImages { get; } = new();
        public static void ShowToCamera(string imagePath) => CameraImages.Enqueue(imagePath);
        public static void ShowToCamera(Bitmap image) => CameraImages.Enqueue(image);
        public static List<Request> Requests { get; } = new();
        static MobileBarcodeScanner() { Android.Host.Reset_ += () => { CameraImages.Clear(); Requests.Clear(); }; }

        public Android.Views.View CustomOverlay { get; set; }
        public bool UseCustomOverlay { get; set; }
        public bool IsTorchOn { get; private set; }
        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        public Task<Result> Scan() => Scan(null);

        /// <summary>The decoded barcode of the next image handed to the camera; null when none was (cancelled) or none is found.</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var request = new Request { Scanner = this, Options = options, Image = CameraImages.Count > 0 ? CameraImages.Dequeue() : null };
            Requests.Add(request);
            try
            {
                var bitmap = request.Image as Bitmap ?? (request.Image is string path ? BitmapFactory.DecodeFile(path) : null);
                if (bitmap != null) request.Result = Decode(bitmap, options);
                return Task.FromResult(request.Result);
            }
            catch (Exception e) { return Task.FromException<Result>(e); }
        }

        static Result Decode(Bitmap bitmap, MobileBarcodeScanningOptions options)
        {
            // Luminance of each pixel over a white background.
            var gray = new byte[bitmap.Width * bitmap.Height];
            for (int y = 0, i = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++, i++)
                {
                    int c = bitmap.GetPixel(x, y), a = (c >> 24) & 255;
                    int l = (((c >> 16) & 255) * 299 + ((c >> 8) & 255) * 587 + (c & 255) * 114) / 1000;
                    gray[i] = (byte)((l * a + 255 * (255 - a)) / 255);
                }
            var reader = new BarcodeReaderGeneric { AutoRotate = true, Options = new DecodingOptions { PureBarcode = options?.PureBarcode ?? false, TryHarder = true } };
            return reader.Decode(new RGBLuminanceSource(gray, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.Gray8));
        }
    }
}
