/*
 * Cost.Editor subclass that adds nothing and passes the label and both source editors straight
 * through.
 */
namespace Optimum.Trd.Cost
{
	internal class Reader : Editor
	{
		public Reader(string label, Quantity.Editor quantity, UntCost.Editor untCost) : base(label, quantity, untCost)
		{
		}
	}
}
