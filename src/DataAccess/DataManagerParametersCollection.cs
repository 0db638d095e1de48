using System.Collections;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Implements a collection of data manager parameter sets
	/// </summary>
	public class DataManagerParametersCollection : CollectionBase, IDataManagerParametersCollection
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DataManagerParametersCollection()
		{
		}
		
		/// <summary>
		/// Simple [] operator
		/// </summary>
		public IDataManagerParameters this[int index]  
		{
			get  
			{
				return((IDataManagerParameters)List[index]);
			}
		}

		/// <summary>
		/// Adds a parameter set to the collection and returns its index
		/// </summary>
		public int Add(IDataManagerParameters parameters)  
		{
			// Returns the zero-based index of the new set.
			return List.Add(parameters);
		}

		/// <summary>
		/// Remove an index from the collection
		/// </summary>
		/// <param name="index"></param>
		public void Remove(int index)
		{
			// Later sets move down one place, so indexes returned by earlier Add calls shift.
			List.RemoveAt(index);
		}
	}
}
