using System;

namespace Quariza.UAMS
{
    #region "Enumerations"

    /// <summary>
    /// Enum identifying the basic data types for data manager parameters.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This enum need to be extended to support more data types of parameters.
    /// </para>
    /// </remarks>
    public enum DataManagerParameterType
    {
        /// <summary>
        /// Basic value kinds a data manager parameter can carry.
        /// </summary>
        String,
        Integer,
        Date,
        Boolean,
        Double
    }


    /// <summary>
    /// Enum identifying the different data managers supported by the DAL.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This enum need to be extended to support more data managers.
    /// </para>
    /// </remarks>
    public enum DataManagerType
    {
        /// <summary>
        /// Selects which data manager IDataManagerFactory.CreateDataManager builds.
        /// </summary>
        UserAccount,
        UserAccountHistory,
        PasswordResetUsagePolicy,
        Question,
        QuestionAnswer,
        ChallengePolicy,
        WorkOrderTemplate,
        EMailListener,
        LoggingPolicy
    }

    /// <summary>
    /// Enum identifying the different database model supported by the DAL.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This enum need to be extended to support new databases.
    /// </para>
    /// </remarks>
    public enum DatabaseType
    {
        /// <summary>
        /// Database kinds the DAL can target; Invalid marks a type that was not recognised.
        /// </summary>
        SQLServer,
        Oracle,
        Access,
        Invalid
    }

    /// <summary>
    /// Enum identifying types email system types.
    /// </summary>
    /// <remarks>
    /// <para>
    /// At the time being only two types of email systems are 
    /// supported by the UAMS version 1.0 (MAPI, and SMTP)
    /// </para>
    /// </remarks>
    public enum EMailSystem
    {
        MAPI,
        SMTP
    }

    /// <summary>
    /// Enum identifying the errors that can occur in the Data Access Layer.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This enum need to be extended to support new error codes.
    /// </para>
    /// </remarks>
    public enum DALErrorCode
    {
        /// <summary>
        /// Unexpected wraps arbitrary failures; UnexpectedNullReference is raised when a required
        /// reference is null.
        /// </summary>
        Unexpected,
        UnexpectedNullReference,
        TooBusy
    }
    #endregion
}
