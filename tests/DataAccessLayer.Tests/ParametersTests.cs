/*
 * Checks that DataManagerParametersCollection hands out ascending indexes, closes the gap after
 * removal by index and gives null for an unknown key.
 */
using System.Collections.Generic;
using Xunit;

namespace Quariza.UAMS.DataAccess.Tests
{
	public class ParametersTests
	{
		private static DataManagerParameters Question(int id)
		{
			DataManagerParameters parameters = new DataManagerParameters();
			parameters.Add("Id", new DataManagerParameter(DataManagerParameterType.Integer, id));
			return parameters;
		}

		[Fact]
		public void ParametersAreFoundByKeyAndRemovedByIndex()
		{
			DataManagerParametersCollection collection = new DataManagerParametersCollection();
			Assert.Equal(0, collection.Add(Question(1)));
			Assert.Equal(1, collection.Add(Question(2)));
			Assert.Equal(2, collection.Add(Question(3)));

			// Removing index 1 drops the second entry, so the third moves to index 1, as the
			// asserts below expect.
			collection.Remove(1);

			List<object> ids = new List<object>();
			foreach (IDataManagerParameters parameters in collection)
			{
				ids.Add(parameters["Id"].ParameterValue);
			}
			Assert.Equal(new object[] { 1, 3 }, ids);
			Assert.Equal(3, collection[1]["Id"].ParameterValue);
			Assert.Null(collection[0]["Text"]);
		}
	}
}
