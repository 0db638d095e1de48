using System.Collections;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// A set of named data manager parameters.
	/// </summary>
	public class DataManagerParameters : IDataManagerParameters
	{
		InternalDataManagerParameters m_InternalDictionary = null;

		#region IDataManagerParameters Construction

		/// <summary>
		/// Default constructor
		/// </summary>
		public DataManagerParameters()
		{
			m_InternalDictionary = new InternalDataManagerParameters();
		}
		
		/// <summary>
		/// [] operator
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public IDataManagerParameter this[string key]
		{
			get
			{
				// A missing key returns null rather than throwing, so reading ParameterValue from
				// the result then throws NullReferenceException.
				return m_InternalDictionary[key];
			}
		}
			
		/// <summary>
		/// Adds a parameter (key/value)
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Add(string key, IDataManagerParameter value)
		{
			// Keys are case-sensitive. Adding a key twice throws ArgumentException, and a null key
			// throws ArgumentNullException.
			m_InternalDictionary.Add(key, value);
		}

		#endregion
	}

	/// <summary>
	/// Simple helper class that implements a Key/Value pair behavior
	/// </summary>
	public class InternalDataManagerParameters : DictionaryBase
	{
		#region InternalDataManagerParameters Implementation

		/// <summary>
		/// Default constructor
		/// </summary>
		internal InternalDataManagerParameters()
		{		
		}

		/// <summary>
		/// The [] operator - returns a parameter, given a key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public IDataManagerParameter this[object key]
		{
			get
			{
				return (IDataManagerParameter)Dictionary[key];
			}
		}
			
		/// <summary>
		/// Adds a (key,val) pair
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void Add(object key, object value)
		{
			Dictionary.Add(key, value);
		}
	
		#endregion
	}
}
