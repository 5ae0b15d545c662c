/*
 * Declares an empty internal class whose only member is a parameterless constructor.
 */
namespace PrinoVex.Recovery.Email
{
	class ExceptionMessages
	{
		public ExceptionMessages()
		{
		}
	} //ExceptionMessages
}
