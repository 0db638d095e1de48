using System;
using System.Diagnostics;
using System.Data;
using System.Xml;
using Quariza.Utils;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Reads and updates the password reset usage policy in the configuration file.
	/// </summary>
	public class PasswordResetPolicyDataManager : BasePolicyDataManager
	{
		/// <summary>
		/// Stored in the file as the limit; it is read back as 0 and 0 is written back as this
		/// word.
		/// </summary>
		private const string strUNLIMITED	= "Unlimited";		//RESX not required.

		public PasswordResetPolicyDataManager(IDataManagerFactory managerFactory) : base(managerFactory)
		{
		}

		#region Private Methods
		/// <summary>
		/// Creates a new password reset usage policy into files if none is found.
		/// </summary>
		/// <returns>True if policy is added, false otherwise.</returns>
		private bool AddPasswordResetUsagePolicyToXML()
		{
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				//Load the config file.
				bool bFound = false;
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(m_ManagerFactory.XMLFileName);

				//Create Section element.
				XmlElement xeSection = xmlDoc.CreateElement("section");
				XmlAttribute xaName = xmlDoc.CreateAttribute("name");
				xaName.Value = "UsagePolicy";
				XmlAttribute xaType = xmlDoc.CreateAttribute("type");
				xaType.Value = "Quariza.UAMS.BusinessLogic.UserAccountConfigHandler,BusinessLogicLayer";
				xeSection.Attributes.Append(xaName);
				xeSection.Attributes.Append(xaType);

				XmlNode xnConfigSection = xmlDoc.SelectSingleNode("configuration/configSections");
				//Cycle through all section elements to attempt to find the UserAccount section.
				if (xnConfigSection.HasChildNodes)
				{
					int iIndex = 0;
					for (;iIndex < xnConfigSection.ChildNodes.Count;iIndex++)
					{
						// Attributes is null for non-element nodes such as comments, so those are
						// skipped. Only the first attribute of each element is checked.
						if (xnConfigSection.ChildNodes[iIndex].Attributes != null && xnConfigSection.ChildNodes[iIndex].Attributes[0].Value.Equals("UserAccount"))
							break;
					}
					//Add the new Section element.
					if (iIndex < xnConfigSection.ChildNodes.Count && xnConfigSection.ChildNodes[iIndex].Attributes[0].Value.Equals("UserAccount"))
					{
						bFound = true;
						xnConfigSection.ChildNodes[iIndex].AppendChild(xeSection);

						//Create the UsagePolicy element.
						XmlElement xeUP = xmlDoc.CreateElement("UsagePolicy");
						XmlAttribute xaMax = xmlDoc.CreateAttribute("maxNumberOfResets");
						xaMax.Value = strUNLIMITED;
						XmlAttribute xaInterval = xmlDoc.CreateAttribute("timeInterval");
						// The defaults are an unlimited number of resets, with an interval and
						// lockout of 24 each.
						xaInterval.Value = "24";
						XmlAttribute xaLockOut = xmlDoc.CreateAttribute("lockOutPeriod");
						xaLockOut.Value = "24";
						xeUP.Attributes.Append(xaMax);
						xeUP.Attributes.Append(xaInterval);
						xeUP.Attributes.Append(xaLockOut);

						// UserAccount must be a direct child of the configuration root.
						XmlNode xnUserAccount = xmlDoc.SelectSingleNode("configuration/UserAccount");
						xnUserAccount.AppendChild(xeUP);

						//Save changes.
						xmlDoc.Save(m_ManagerFactory.XMLFileName);
					}
				}
				return bFound;
			}
		}

		/// <summary>
		/// Loads the current password reset policy.
		/// </summary>
		/// <param name="RowValues">Pass by reference.  RowValues to be populated.</param>
		/// <returns>True if the read is successful, false otherwise.</returns>
		private bool ReadPasswordResetUsagePolicyFromXML(ref object[] RowValues)
		{
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				bool bFound = false;
				//Load the config file.
				XmlTextReader reader = new XmlTextReader(m_ManagerFactory.XMLFileName);
				try
				{
					reader.XmlResolver = null;
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							// The element name is matched with case, unlike the e-mail readers.
							// The first UsagePolicy that has attributes wins.
							if (reader.Name == "UsagePolicy" && reader.HasAttributes)
							{
								bFound = true;
								for (int i = 0; i < reader.AttributeCount; i++)
								{
									reader.MoveToAttribute(i);
									switch (reader.Name)
									{
										case "maxNumberOfResets":
											//Check if unlimited.
											if (strUNLIMITED == reader.Value)
											{
												// Only the exact word "Unlimited" maps to 0. Any
												// other non-numeric value makes Int32.Parse throw.
												RowValues[0] = 0;
												// Inside the switch, continue moves on to the next
												// attribute of the for loop.
												continue;
											}
											RowValues[0] = Int32.Parse(reader.Value);
											continue;
										case "timeInterval":
											RowValues[1] = Int32.Parse(reader.Value);
											continue;
										case "lockOutPeriod":
											RowValues[2] = Int32.Parse(reader.Value);
											continue;
									}
								}
								// Ends the scan after the first matching element.
								break;
							}
						}
					}
				}
				finally
				{
					reader.Close();
				}
				return bFound;
			}
		}

		#endregion

		#region Public Methods
		///<summary>
		/// Get the current password reset policy.
		///</summary>
		public override DataSet GetPolicy()
		{
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				DataSet ds = null;
				try
				{
					// Construct DataSet.
					ds = new DataSet();
					DataTable dtResetPolicy = new DataTable();					
					dtResetPolicy.Columns.Add("MaxNumberOfResets", IntType);
					dtResetPolicy.Columns.Add("PasswordResetTimeInterval", IntType);
					dtResetPolicy.Columns.Add("LockOutPeriod", IntType);

					// Define array to contain the row values
					// Initialize all elements to its default values.
					object[] dr = new object[3];

					//Load password reset usage policy, if none is found, create
					//a new usage policy.
					if(!ReadPasswordResetUsagePolicyFromXML(ref dr))
					{
						AddPasswordResetUsagePolicyToXML();
						ReadPasswordResetUsagePolicyFromXML(ref dr);
					}

					// Add row to data table.
					dtResetPolicy.Rows.Add(dr);

					// Add the data table to the dataset.
					ds.Tables.Add(dtResetPolicy);
				}
				catch (DataAccessLayerException dalex)
				{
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
		/// Updates the current password reset policy.
		/// </summary>
		/// <param name="parameters">Instance of DataManagerParameters</param>
		public override void Update(IDataManagerParameters parameters)
		{
			//Load the config file.
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(m_ManagerFactory.XMLFileName);

			//Set attributes
			XmlElement xNode = (XmlElement)xmlDoc.SelectSingleNode("*/UserAccount/UsagePolicy");
			// The check uses the string form, so an int 0 and a string "0" are both saved as
			// "Unlimited".
			if ("0" == parameters["MaxNumberOfResets"].ParameterValue.ToString())
				xNode.SetAttribute("maxNumberOfResets", strUNLIMITED);
			else
				xNode.SetAttribute("maxNumberOfResets", parameters["MaxNumberOfResets"].ParameterValue.ToString());
			xNode.SetAttribute("timeInterval", parameters["TimeInterval"].ParameterValue.ToString());
			xNode.SetAttribute("lockOutPeriod", parameters["LockOutPeriod"].ParameterValue.ToString());

			//Save changes.
			xmlDoc.Save(m_ManagerFactory.XMLFileName);
		} // Update
		#endregion
	}
}
