/*
 * Gives policy data managers do-nothing defaults for the data manager interface and for GetPolicy
 * and Update, which subclasses override as needed. It keeps the factory that subclasses read
 * settings from, such as the XML file path, and Type objects that subclasses use for DataTable
 * columns.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Base class that implements some common functions shared by all
	/// policy data managers
	/// </summary>
	public class BasePolicyDataManager : IPolicyDataManager
	{
		// Local Members
		protected IDataManagerFactory m_ManagerFactory = null;
		/// <summary>
		/// Filled once in the constructor and used as DataTable column types by subclasses.
		/// </summary>
		protected Type IntType;
		protected Type BoolType;
		protected Type DateType;
		protected Type StringType;

		// Apply this throughout the file
		protected static TraceSwitch sm_TraceLevel = new TraceSwitch("DataAccessLayer", "Tracing switch for the " +
			"Data Access Layer");

		public BasePolicyDataManager(IDataManagerFactory managerFactory)
		{
			// local init
			m_ManagerFactory = managerFactory;
			// These names resolve from the core library, so each field equals typeof of that type.
			this.IntType = System.Type.GetType("System.Int32");
			this.BoolType = System.Type.GetType("System.Boolean");
			this.DateType = System.Type.GetType("System.DateTime");
			this.StringType = System.Type.GetType("System.String");
		}


		/// <summary>
		/// Default for managers without a policy, so callers must handle a null DataSet.
		/// </summary>
		public virtual DataSet GetPolicy()
		{
			return null;
		}
	
		public virtual void Update(IDataManagerParameters parameters)
		{
		}


		#region IDataManager implementation
		public virtual string TableName
		{
			get
			{return null;}
		}

		/// <summary>
		/// Default Find and GetAll return null, GetNextId returns 0, and Insert and Delete do
		/// nothing.
		/// </summary>
		public virtual DataSet Find(System.Int32 id)
		{
			return null;
		}
		public virtual void Insert(IDataManagerParameters parameters)
		{}

		public virtual void Delete(System.Int32 id)
		{}
		
		public virtual DataSet GetAll()
		{
			return null;
		}

		public virtual int GetNextId()
		{
			return 0;
		}

		#endregion
	}
}
