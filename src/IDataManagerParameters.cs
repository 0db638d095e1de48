using System.Collections;

namespace Quariza.UAMS
{
    #region "Interface IDataManagerParameters"

    /// <summary>
    /// Provides definition to a collection of IDataManagerParameter.
    /// This collection is used to pass parameters to the methods of the 
    /// Data Access Layer instead of using a bunch of arguments.
    /// </summary>
    /// <remarks>
    /// <para>
    /// 1) This Interface reference should be used instead of accessing a 
    /// class that implements it.
    /// </para>
    /// <para>
    /// 2) All class that implements this interface need to provide the 
    /// representation for parameter as described in the UAMS DAL specification.
    /// A set of "magic" Strings should be used to access the parameters of the 
    /// collection.
    /// </para>
	/// </remarks>
    public interface IDataManagerParameters
    {
        #region "Properties"
        ///<summary>Property gets an item with the specified key. </summary>
        IDataManagerParameter this[string key]{ get; }
        #endregion

        #region "Method(s)"
        /// <summary>
        /// Registers a parameter under the key that data managers later use to look it up.
        /// </summary>
        void Add(string key, IDataManagerParameter value);
        #endregion
    }
    #endregion

    #region "Interface IDataManagerParametersCollection"

    /// <summary>
    /// Provides definition to a collection of IDataManagerParameters.
    /// This collection is used to pass parameters to the special method of the 
    /// Data Access Layer such as "Insert" which accepts a collection of parameter 
    /// in order to store an array of object in the database with a single call.
    /// To allow that type of operation this class is introduced to "wrap" a 
    /// collection of IDataManagerParameters.
    /// </summary>
    /// <remarks>
    /// <para>
    /// 1) This Interface reference should be used instead of accessing a 
    /// class that implements it.
    /// </para>
    /// <para>
    /// 2) This interface will "inherit" all members of the ICollection interface 
    /// as described in the UAMS DAL specification.
    /// </para>
	/// </remarks>
    public interface IDataManagerParametersCollection : ICollection
    {
        #region "Properties"
        /// <summary>
        /// Gets the parameter set at the given position in the collection.
        /// </summary>
        IDataManagerParameters this[int index] { get; }
        #endregion

        #region "Method(s)"
        /// <summary>
        /// Adds a parameter set and returns its position in the collection.
        /// </summary>
        int Add(IDataManagerParameters parameters);
        void Remove(int index);
        #endregion
    }
    #endregion

    #region "Interface IDataManagerParameter"

    /// <summary>
    /// Provides definition to parameter of a IDataManagerParameters collection.
    /// This parameter will hold the "actual" data (value of the parameter)
    /// used to pass along the different methods of the Data Access Layer whenever 
    /// parameters are needed.
    /// </summary>
    /// <remarks>
    /// <para>
    /// 1) This Interface reference should be used instead of accessing a 
    /// class that implements it.
    /// </para>
    /// <para>
    /// 2) All class that implements this interface need to provide the 
    /// representation for parameter as described in the UAMS DAL specification.
    /// </para>
	/// </remarks>
    public interface IDataManagerParameter
    {
        #region "Property(ies)"
        /// <summary>
        /// The value is passed as object, so each data manager casts it to the type its command
        /// requires.
        /// </summary>
        object ParameterValue { get ; set; }
        #endregion
    }
    #endregion
}
