/*
 * Option reader that offers four status choices read from localized resources.
 */
using Optimum.Library;

namespace Optimum.Trd.ClcStatus
{
    class Reader : OptionReader
    {
        /// <summary>
        /// A static initializer fills this array once, when the type is first used, so a later
        /// change to StatusResources.Culture leaves the texts as they are.
        /// </summary>
        public static string[] Options = new[]
		{
			StatusResources.option0,
			StatusResources.option1,
			StatusResources.option2,
			StatusResources.option3
		};

        public Reader(string label) : base(label, Options)
        {
        }
    }
}
