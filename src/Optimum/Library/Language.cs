using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Java.Util;

namespace Optimum.Library
{
    /// <summary>
    /// Language manager, app specific, based upon http://forums.xamarin.com/discussion/2054/changing-languages-programmatically
    /// </summary>
    internal static class Language
    {
        #region Fields
        /// <summary>
        /// ISO 639-1 en
        /// </summary>
        public const string EN = "en";
        /// <summary>
        /// ISO 639-1 lt
        /// </summary>
        public const string LT = "lt";
        /// <summary>
        /// Language identifier constants array.
        /// </summary>
        public static string[] Supported = new string[] { EN, LT };
        /// <summary>
        /// Default language.
        /// </summary>
        public const string Default = EN;
        #endregion
        #region Methods
        /// <summary>
        /// Sets UI language, creates new configuration.
        /// </summary>
        /// <param name="language">ISO 639-1 language two-letter code.</param>
        /// <exception cref="ArgumentNullException">language is null.</exception>
        public static void SetUiLanguage(string language)
        {
            // Only null or empty codes are rejected; any other code is applied as the language,
            // with the US region.
            if (!Tools.HasValue(language))
                throw new ArgumentNullException("language");

            string country;
            string culture;

            // Only Lithuanian gets its own region; every other code, including ones outside
            // Supported, uses the US region and en-US culture.
            if (language == LT)
            {
                country = "LT";
                culture = "lt-LT";
            }
            else
            {
                country = "US";
                culture = "en-US";
            }

            // Java and .NET each hold their own locale; both are set so Android resources and .NET
            // formatting agree.
            Java.Util.Locale.Default = new Java.Util.Locale(language, country);
#pragma warning disable // Obsolete.
            Configuration configuration = new Configuration { Locale = Java.Util.Locale.Default };
#pragma warning restore
#pragma warning disable CA1422 // Obsolete.
            // The context this returns is discarded, so the call has no effect on the
            // application's resources.
            Android.App.Application.Context.CreateConfigurationContext(configuration);
#pragma warning restore CA1422
            // Only the calling thread's cultures change; other threads keep theirs.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
        }
        #endregion
    }
}
