using System;

namespace Quariza.Utils
{
	/// <summary>
	/// Receives the exceptions that a publisher fires.
	/// </summary>
	public interface IExceptionSubscriber
	{
		void OnError(Exception exception);
	}
}
