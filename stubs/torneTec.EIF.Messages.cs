// Stand-in for the outside library torneTec.EIF.Messages (progress messages). Not the library
// itself: only the members that the plug-in uses, written from its calls.
using System;

namespace torneTec.EIF.Messages.Definitions.Interfaces
{
	public interface IFMessagesProgress
	{
		int GetProgressHandle(string source, int maximum);
		void AddMessage(int handle, int progress, string key, string format, object[] args);
		void ReleaseProgressHandle(int handle);
	}
}

namespace torneTec.EIF.Messages.Definitions
{
	using torneTec.EIF.Messages.Definitions.Interfaces;

	/// <summary>Writes each progress message as a line.</summary>
	public class MessagesProgressDefault : IFMessagesProgress
	{
		int handles;

		public int GetProgressHandle(string source, int maximum)
		{
			return ++handles;
		}

		public void AddMessage(int handle, int progress, string key, string format, object[] args)
		{
			Console.WriteLine("[{0}] {1}: {2}", handle, progress, string.Format(format, args));
		}

		public void ReleaseProgressHandle(int handle)
		{
		}
	}
}
