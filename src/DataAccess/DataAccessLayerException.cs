using System;
using System.Collections;
using System.Runtime.Serialization;
using Quariza.Utils;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Base class for all the exceptions that are thrown by the Data Access Layer.
	/// </summary>
	[Serializable]
	public class DataAccessLayerException : ApplicationException, IExceptionPublisher
	{
		private DALErrorCode m_ErrorCode;
		/// <summary>
		/// Static, so subscribers added through ClassRegisterSubscriber are shared by every
		/// instance. This class never removes them.
		/// </summary>
		private static ArrayList sm_Listeners = new ArrayList();

		/// <summary>
		/// Construction - DataAccessLayerException 
		/// </summary>
		public DataAccessLayerException(DALErrorCode errorCode)    
		{
			m_ErrorCode = errorCode;
		}

		/// <summary>
		/// Construction - DataAccessLayerException
		/// </summary>
		public DataAccessLayerException(DALErrorCode errorCode, Exception exception) : base("", exception)
		{
			// The message is empty, and the cause is kept as InnerException.
			m_ErrorCode = errorCode;
		}

		/// <summary>
		/// Construction - DataAccessLayerException 
		/// </summary>
		public DataAccessLayerException(SerializationInfo information, StreamingContext context) 
			: base(information, context)
		{
			// The "m_ErrorCode" key must match the name written in GetObjectData, or
			// deserialization fails.
			m_ErrorCode = (DALErrorCode)information.GetInt32("m_ErrorCode");
		}

		/// <summary>
		/// Stores data about this exception in an information for serialization.
		/// </summary>
		public override void GetObjectData(SerializationInfo information, StreamingContext context)
		{   
			base.GetObjectData(information, context);
			information.AddValue("m_ErrorCode", m_ErrorCode);
		}

		/// <summary>
		/// This function will return the error code for the DataAccessLayerException.
		/// </summary>
		public long ErrorCode        
		{
			get 
			{
				// Widened to long from the DALErrorCode's underlying value.
				return (long)m_ErrorCode;
			}
		}

		#region IExceptionPublisher implementation

		/// <summary>
		/// RegisterSubscriber - register a class to receive events from publisher
		/// </summary>
		/// <param name="subscriber">the object to register</param>
		public void RegisterSubscriber(IExceptionSubscriber subscriber)
		{
		}

		/// <summary>
		/// ExceptionRegisterSubscriber - the method register a class to receive 
		/// events from publisher
		/// </summary>
		/// <param name="subscriber">the object to register</param>
		public static void ClassRegisterSubscriber(IExceptionSubscriber subscriber)
		{
			sm_Listeners.Add(subscriber);
		}

		#endregion

		// Print the exception and all the internal information
		public override string ToString()
		{
			string details = "";

			// Start with base method
			details += base.ToString();

			return details;
		}

		// Fire the exception
		public void FireOnError()
		{	
			// Subscribers run in registration order on the calling thread. One that throws stops
			// the rest and replaces this exception for the caller.
			foreach (IExceptionSubscriber subscriber in sm_Listeners)
			{
				subscriber.OnError(this);
			}
		}
	}
}
