/*
 * Carries one text value, set once by the constructor and read-only outside.
 */
namespace Galtetec.Core.Services
{
	public class PushEventArgs
	{
		public PushEventArgs(string s)
		{
			Text = s;
		}

		public string Text { get; private set; }
	}
}
