/*
 * Declares an empty internal class. Its constructor does nothing and it holds no state.
 */
namespace PrinoVex.Recovery.Email
{
	internal class IndexCols
	{
		public IndexCols()
		{

		}
	}
}
