using System;
using System.Diagnostics;
using System.Data;
using System.Xml;
using Quariza.Utils;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Reads and updates the tracing levels and log file settings in the service configuration file.
	/// </summary>
	public class LoggingPolicyDataManager : BasePolicyDataManager
	{
		/// <summary>
		/// These names are both the DataSet column names and the parameter keys Update expects.
		/// </summary>
		private const string strMETHODTRACERLEVEL		= "MethodTraceLevel";
		private const string strACCOUNTMANAGEMENT		= "AccountManagement";
		private const string strACCOUNTMANAGEMENTSERVICE = "AccountManagementService";
		private const string strLOGFILEACTIVE			= "LogFileActive";
		private const string strLOGFILEPATH				= "LogFilePath";
		private const string strVALUE					= "value";
		private const string strFILENAME				= "fileName";
		private const string strNAME					= "name";
		private const string strDESTINATION				= "Destination";
		private const string strTYPE					= "type";
		private const string strLOGFILE					= "LogFile";
		private const string strACTIVE					= "active";

		//System.Diagnostics tag.
		private const string strMETHODTRACERLEVELPATH				= "*/system.diagnostics/switches/add[@name = \"MethodTraceLevel\"]";
		/// <summary>
		/// The leading * matches any root element. Each switch is found by its name attribute.
		/// </summary>
		private const string strACCOUNTMANAGEMENTLEVELPATH			= "*/system.diagnostics/switches/add[@name = \"AccountManagement\"]";
		private const string strACCOUNTMANAGEMENTSERVICELEVELPATH	= "*/system.diagnostics/switches/add[@name = \"AccountManagementService\"]";
		private const string strLOGACTIVEPATH						= "*/Diagnostics/TracingDestinations/Destination[@type = \"LogFile\"]";
		private const string strSYSTEMDIAGNOSTICSWITCHES			= "*/system.diagnostics/switches";
		private const string strTRACINGDESTINATIONS					= "*/Diagnostics/TracingDestinations";

		public LoggingPolicyDataManager(IDataManagerFactory managerFactory) : base(managerFactory)
		{
		}

		#region Private Methods
		/// <summary>
		/// Loads the current logging options from xml file.
		/// </summary>
		/// <param name="RowValues">Pass by reference.  RowValues to be populated.</param>
		/// <returns>True if the read is successful, false otherwise.</returns>
		private bool ReadLoggingPolicy(ref object[] RowValues)
		{
			// Stops at the first missing node and returns false, leaving the later slots of
			// RowValues unset. GetPolicy then adds the missing nodes and reads again.
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				//Load the config file.
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(m_ManagerFactory.ServiceXMLFileName);

				//Get MethodTraceLevel
				XmlElement xNode = (XmlElement)xmlDoc.SelectSingleNode(strMETHODTRACERLEVELPATH);
				if (xNode != null)
				{
					string strLevel = xNode.GetAttribute(strVALUE);
					// Int32.Parse throws on a non-numeric value. The exception is not caught here,
					// and GetPolicy wraps it.
					int iLevel = Int32.Parse(strLevel);
					RowValues[0] = iLevel;
				}
				else
				{
					if(mt != null)
						mt.TraceVerbose("MethodTrace Level not found.");
					return false;
				}

				//Get AccountManagement Tracing Level
				xNode = (XmlElement)xmlDoc.SelectSingleNode(strACCOUNTMANAGEMENTLEVELPATH);
				if (xNode != null)
				{
					string strLevel = xNode.GetAttribute(strVALUE);
					int iLevel = Int32.Parse(strLevel);
					RowValues[1] = iLevel;
				}
				else
				{
					if(mt != null)
						mt.TraceVerbose("Account Management Traicing Level not found.");
					return false;
				}

				//Get AccountManagementService Tracing Level
				xNode = (XmlElement)xmlDoc.SelectSingleNode(strACCOUNTMANAGEMENTSERVICELEVELPATH);
				if ( xNode != null)
				{
					string strLevel = xNode.GetAttribute(strVALUE);
					int iLevel = Int32.Parse(strLevel);
					RowValues[2] = iLevel;
				}
				else
				{
					if(mt != null)
						mt.TraceVerbose("Account Management Service Traicing Level not found.");
					return false;
				}

				//Get LogFile Active
				xNode = (XmlElement)xmlDoc.SelectSingleNode(strLOGACTIVEPATH);
				if (xNode != null)
				{
					string strState = xNode.GetAttribute(strACTIVE);
					bool bState = false;
					// Only "yes", in any case, means active.
					if (string.Compare(strState,"yes",true) == 0)
						bState = true;
					RowValues[3] = bState;
				}
				else
				{
					if(mt != null)
						mt.TraceVerbose("Log Active state not found.");
					return false;
				}

				//Get LogFile path
				string strPath = "";
				// fileName is optional. Without it the path is derived from the config name, for
				// example "C:\UAMS\AccountManagementService.exe.config" gives
				// "C:\UAMS\AccountManagementService.trace". Replace is case-sensitive and changes
				// nothing if the suffix is absent.
				if(xNode.Attributes[strFILENAME] != null)
					strPath = xNode.GetAttribute(strFILENAME);
				else
					strPath = m_ManagerFactory.ServiceXMLFileName.Replace(".exe.config",".trace");
				RowValues[4] = strPath;
				return true;
			} // using
		}

		/// <summary>
		/// Creates a new logging options within xml file if none existed.
		/// </summary>
		private void AddLoggingPolicy()
		{
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				//Load the config file.
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(m_ManagerFactory.ServiceXMLFileName);

				//Create the add element
				//<add name="MethodTraceLevel" value="1" />
				XmlElement xeAdd = xmlDoc.CreateElement("add");
				// A single template element is reused. Its name attribute is set before each
				// Clone, and the deep clone keeps that value, with the level defaulting to "1".
				XmlAttribute xaName = xmlDoc.CreateAttribute(strNAME);
				XmlAttribute xaValue = xmlDoc.CreateAttribute(strVALUE);
				xaValue.Value = "1";
				xeAdd.Attributes.Append(xaName);
				xeAdd.Attributes.Append(xaValue);

				//This node should never be null, but we will add it anyway.
				XmlElement xNode = (XmlElement)xmlDoc.SelectSingleNode(strMETHODTRACERLEVELPATH);
				if (xNode == null)
				{
					if(mt != null)
						mt.TraceVerbose("Adding MethodTrace Level.");
					xaName.Value = strMETHODTRACERLEVEL;
					XmlElement xeMethodTracerLevel = (XmlElement)xeAdd.Clone();
					XmlNode xnNode = xmlDoc.SelectSingleNode(strSYSTEMDIAGNOSTICSWITCHES);
					xnNode.AppendChild(xeMethodTracerLevel);
				}

				//This node should never be null, but we will attempt to add it anyway.
				xNode = (XmlElement)xmlDoc.SelectSingleNode(strACCOUNTMANAGEMENTLEVELPATH);
				if (xNode == null)
				{
					if(mt != null)
						mt.TraceVerbose("Adding AccountManagement Tracing Level.");
					xaName.Value = strACCOUNTMANAGEMENT;
					XmlElement xeAccMangLevel = (XmlElement)xeAdd.Clone();
					XmlNode xnNode = xmlDoc.SelectSingleNode(strSYSTEMDIAGNOSTICSWITCHES);
					xnNode.AppendChild(xeAccMangLevel);
				}

				//This node should never be null, but we will attempt to add it anyway.
				xNode = (XmlElement)xmlDoc.SelectSingleNode(strACCOUNTMANAGEMENTSERVICELEVELPATH);
				if (xNode == null)
				{
					if(mt != null)
						mt.TraceVerbose("Adding AccountManagement Service Tracing Level.");
					xaName.Value = strACCOUNTMANAGEMENTSERVICE;
					XmlElement xeAccMangLevel = (XmlElement)xeAdd.Clone();
					XmlNode xnNode = xmlDoc.SelectSingleNode(strSYSTEMDIAGNOSTICSWITCHES);
					xnNode.AppendChild(xeAccMangLevel);
				}

				//Create the active element
				//<Destination type="LogFile" fileName="C:\UAMS\AccountManagementService.trace" active="yes" />
				xNode = (XmlElement)xmlDoc.SelectSingleNode(strLOGACTIVEPATH);
				if (xNode == null)
				{
					if(mt != null)
						mt.TraceVerbose("LogFile Active State Not found.");
					XmlElement xeDest = xmlDoc.CreateElement(strDESTINATION);
					XmlAttribute xaType = xmlDoc.CreateAttribute(strTYPE);
					xaType.Value = strLOGFILE;
					XmlAttribute xaActive = xmlDoc.CreateAttribute(strACTIVE);
					// The new destination starts inactive and has no fileName, so the read falls
					// back to the derived trace path.
					xaActive.Value = "no";
					xeDest.Attributes.Append(xaType);
					xeDest.Attributes.Append(xaActive);
					XmlNode xnNode = xmlDoc.SelectSingleNode(strTRACINGDESTINATIONS);
					xnNode.AppendChild(xeDest);
				}
				// The file is saved even when nothing was added.
				xmlDoc.Save(m_ManagerFactory.ServiceXMLFileName);
			} // using
		}
		#endregion

		#region Public Methods
		public override DataSet GetPolicy()
		{
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				DataSet ds = null;
				try
				{
					// Construct DataSet.
					ds = new DataSet();
					DataTable dtLoggingPolicy = new DataTable();
					dtLoggingPolicy.Columns.Add(strMETHODTRACERLEVEL, IntType);
					dtLoggingPolicy.Columns.Add(strACCOUNTMANAGEMENT, IntType);
					dtLoggingPolicy.Columns.Add(strACCOUNTMANAGEMENTSERVICE, IntType);
					dtLoggingPolicy.Columns.Add(strLOGFILEACTIVE, BoolType);
					dtLoggingPolicy.Columns.Add(strLOGFILEPATH, StringType);

					// Define array to contain the row values
					// Initialize all elements to its default values.
					object[] dr = new object[5];

					//Load logging policy, if none found, create one.
					if(!ReadLoggingPolicy(ref dr))
					{
						// The second read fills the row from the repaired file. Its result is not
						// checked.
						AddLoggingPolicy();
						ReadLoggingPolicy(ref dr);
					}

					// Add row to data table.
					dtLoggingPolicy.Rows.Add(dr);

					// Add the data table to the dataset.
					ds.Tables.Add(dtLoggingPolicy);
				}
				catch (DataAccessLayerException dalex)
				{
					// DataAccessLayerException passes through as it is, so it is not wrapped a
					// second time.
					throw dalex;
				}
				catch (Exception ex)
				{
					DataAccessLayerException exp = new DataAccessLayerException(DALErrorCode.Unexpected, ex);
					if(mt != null)
						mt.TraceError(exp);
					exp.FireOnError();
					throw exp;
				}
				return ds;
			}
		}

		/// <summary>
		/// No tracer and no wrapping: errors reach the caller as thrown. The log file path is never
		/// written, and LogFileActive must be a boxed bool.
		/// </summary>
		public override void Update(IDataManagerParameters parameters)
		{
			//Load the config file.
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(m_ManagerFactory.ServiceXMLFileName);

			//Set Method Trace Level
			XmlElement xNode = (XmlElement)xmlDoc.SelectSingleNode(strMETHODTRACERLEVELPATH);
			xNode.SetAttribute(strVALUE,parameters[strMETHODTRACERLEVEL].ParameterValue.ToString());

			//Set Account Management Tracing Level
			xNode = (XmlElement)xmlDoc.SelectSingleNode(strACCOUNTMANAGEMENTLEVELPATH);
			xNode.SetAttribute(strVALUE,parameters[strACCOUNTMANAGEMENT].ParameterValue.ToString());

			//Set Account Management Service Tracing Level
			xNode = (XmlElement)xmlDoc.SelectSingleNode(strACCOUNTMANAGEMENTSERVICELEVELPATH);
			xNode.SetAttribute(strVALUE,parameters[strACCOUNTMANAGEMENTSERVICE].ParameterValue.ToString());

			//Set the active state
			xNode = (XmlElement)xmlDoc.SelectSingleNode(strLOGACTIVEPATH);
			if((bool)parameters[strLOGFILEACTIVE].ParameterValue)
				xNode.SetAttribute(strACTIVE,"yes");
			else
				xNode.SetAttribute(strACTIVE,"no");

			//Save changes
			xmlDoc.Save(m_ManagerFactory.ServiceXMLFileName);
		} // Update
		#endregion
	}
}
