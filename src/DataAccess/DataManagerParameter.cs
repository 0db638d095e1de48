using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Helper class that helps storing parameters in the collection
	/// </summary>
	public class DataManagerParameter : IDataManagerParameter
	{
		// Local members
		private object m_Value;
		private DataManagerParameterType m_Type;
		
		public DataManagerParameter(DataManagerParameterType parameterType, 
			                        object parameterValue)
		{
			m_Type = parameterType;
			// The value is stored as given. Callers must cast ParameterValue to the type the
			// manager expects, for example bool for "UserChoosesQuestions".
			m_Value = parameterValue;
		} 

		#region IDataManagerParameter implementation

		public object ParameterValue
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		#endregion
	}
}
