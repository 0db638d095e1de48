namespace Quariza.Utils
{
	/// <summary>
	/// An exception that tells registered subscribers when it occurs.
	/// </summary>
	public interface IExceptionPublisher
	{
		void RegisterSubscriber(IExceptionSubscriber subscriber);
	}
}
