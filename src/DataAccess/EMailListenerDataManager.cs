using System;
using System.Data;
using System.Xml;
using System.Diagnostics;
using Quariza.Utils;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Implementation EMailListener data manager.
	/// </summary>
	public class EMailListenerDataManager: IEMailListenerDataManager, IDataManager
	{
		#region Private Fields                
		/// <summary>
		/// Reference to data manager factory.
		/// </summary>
		protected IDataManagerFactory m_ManagerFactory;

		/// <summary>
		/// One switch shared by every method here. A MethodTracer is built only when the switch is
		/// at Error level or above; otherwise mt is null, and a using block over null simply skips
		/// Dispose.
		/// </summary>
		private static System.Diagnostics.TraceSwitch sm_TraceLevel = new System.Diagnostics.TraceSwitch("DataAccessLayer", "Tracing switch for the Data Access Layer");
		#endregion //Private Fields

		#region Public Methods
		/// <summary>
		/// Constructor.
		/// </summary>
		public EMailListenerDataManager()
		{
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public EMailListenerDataManager( IDataManagerFactory managerFactory ) : this()
		{
			// Every read and write goes through the file name the factory supplies, so the factory
			// must be set before any public method is called.
			m_ManagerFactory = managerFactory;
		}
		/// <summary>
		/// Returns EMailListerner settings.
		/// </summary>
		/// <param name="eMailSystemType">EMail system type (MAPI or SMTP).</param>
		/// <returns>Dataset, which contains EMailListener settings.</returns>
		public DataSet GetSettings( string eMailSystemType )
		{			
			// Builds a single-row table of the settings for one mail system type by streaming the
			// config file, without loading it into a tree.
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				DataSet ds = null;
				XmlTextReader reader = null;
				try
				{
					Type stringType = Type.GetType("System.String");
					Type boolType = Type.GetType("System.Boolean");
					// Construct DataSet.
					ds = new DataSet();
					// Columns are filled by position from dr, so their order must match the
					// indexes 0 to 8 below.
					DataTable dtEMailListenerSettings = new DataTable();
					dtEMailListenerSettings.Columns.Add("Server", stringType);
					dtEMailListenerSettings.Columns.Add("ServerUserName", stringType);
					dtEMailListenerSettings.Columns.Add("ServerUserPassword", stringType);
					dtEMailListenerSettings.Columns.Add("Mailbox", stringType);
					dtEMailListenerSettings.Columns.Add("Password", stringType);
					dtEMailListenerSettings.Columns.Add("FromName", stringType);
					dtEMailListenerSettings.Columns.Add("FromAddress", stringType);
					dtEMailListenerSettings.Columns.Add("EMailSystemType", stringType);
					dtEMailListenerSettings.Columns.Add("Active", boolType);			
					// Define array to contain the row value
					// Initialize all elements to its default values.
					object[] dr = new object[9];
					// Every slot is given a value so the row is complete even when the file has no
					// matching section.
					dr[0] = "";		// Server
					dr[1] = "";		// ServerUserName
					dr[2] = "";		// ServerUserPassword
					dr[3] = "";		// Mailbox
					dr[4] = "";		// Password
					dr[5] = "";		// FromName
					dr[6] = "";		// FromAddress
					// The type is echoed from the argument, not read from the file.
					dr[7] = eMailSystemType;	// EMailSystemType
					dr[8] = false;	// Active
					reader = new XmlTextReader(m_ManagerFactory.XMLFileName);
					// With no resolver, external resources the file refers to, such as a DTD, are
					// not fetched.
					reader.XmlResolver = null;
					// These flags track where the reader is in the stream: inside EMailListener,
					// and inside the element named by eMailSystemType.
					bool bEMailListener = false;
					bool bEMailSystemType = false;
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							// All element and attribute names are matched ignoring case, so "mapi"
							// matches <MAPI>.
							if (string.Compare(reader.Name, "EMailListener", true) == 0)
							{
								// Have reached the EMailListener element,
								// set bEMailListener flag..
								bEMailListener = true;
							}
							else if (string.Compare(reader.Name, eMailSystemType, true) == 0)
							{
								// If found the email system type, set the bEMailSystemType
								// flag to remember.
								bEMailSystemType = true;
								// Get the active attribute value.
								if (reader.HasAttributes)
								{
									// If there is no active attribute, the reader stays on the
									// element, whose Value is empty, so Active stays false.
									reader.MoveToAttribute("active");
									// Only "yes", in any case, turns Active on; "true" or "1"
									// count as off.
									dr[8] = string.Compare(reader.Value, "yes", true) == 0;
								}
							}
							else if (bEMailListener)
							{
								// If we have already read the EMailListener element and 
								// if the email system type is mathced, and found the
								// GeneralSettings element, then read the attribute 
								// settings.
								if (bEMailSystemType &&
									string.Compare(reader.Name, "GeneralSettings", true) == 0 && 
									reader.HasAttributes)
								{
									//<GeneralSettings server="Host IP Address/Name" mailbox="Login ID" password="Password" fromName="From Name" fromAddress="From Address" />
									for (int i = 0; i < reader.AttributeCount; i++)
									{
										// Moving onto attributes leaves the element node, but the
										// next Read still continues from the element. Unknown
										// attribute names are ignored, and a later GeneralSettings
										// in the same section overwrites earlier values.
										reader.MoveToAttribute(i);
										if (string.Compare(reader.Name, "server", true) == 0)
										{
											dr[0] = reader.Value;
										}
										else if (string.Compare(reader.Name, "serverUserName", true) == 0)
										{
											dr[1] = reader.Value;
										}
										else if (string.Compare(reader.Name, "serverUserPassword", true) == 0)
										{
											dr[2] = reader.Value;
										}
										else if (string.Compare(reader.Name, "mailbox", true) == 0)
										{
											dr[3] = reader.Value;
										}
										else if (string.Compare(reader.Name, "password", true) == 0)
										{
											dr[4] = reader.Value;
										}
										else if (string.Compare(reader.Name, "fromName", true) == 0)
										{
											dr[5] = reader.Value;
										}
										else if (string.Compare(reader.Name, "fromAddress", true) == 0)
										{
											dr[6] = reader.Value;
										}
									} // for
								} // if
							}
						} // if element
						else if (reader.NodeType == XmlNodeType.EndElement)
						{
							// Clearing the flags on end tags stops GeneralSettings under another
							// system type from being read.
							if (string.Compare(reader.Name, "EMailListener", true) == 0)
							{
								bEMailListener = false;
							}
							else if (string.Compare(reader.Name, eMailSystemType, true) == 0)
							{
								bEMailSystemType = false;
							}
						} // else if end element
					} // while

					// Add row to data table.
					dtEMailListenerSettings.Rows.Add(dr);

					// Add the data table to the dataset.
					ds.Tables.Add(dtEMailListenerSettings);
				}
				catch (Exception ex)
				{
					// Any failure, such as a missing file or malformed XML, is raised as
					// Unexpected, with the original as the inner exception, after FireOnError.
					DataAccessLayerException exp = new DataAccessLayerException(DALErrorCode.Unexpected, ex);
					exp.FireOnError();
					throw exp;
				}
				finally
				{
					// Runs on both the success and the error path, so the file handle is released
					// either way.
					if (reader != null)
						reader.Close();
				}
				// On success there is always one table with exactly one row, holding defaults
				// where nothing matched.
				return ds;
			}
		}

		/// <summary>
		/// Returns EMailListerner template.
		/// </summary>
		/// <param name="eMailSystemType">EMail system type (MAPI or SMTP).</param>
		/// <param name="userAccountEvent">UserAccount Event. ADD, RESET, UPDATE or DELETE.</param>
		/// <param name="eventStatus">Event Stauts, SUCCESS / FAILED.</param>
		/// <returns>Dataset, which contains EMailListener template.</returns>
		public DataSet GetTemplate( string eMailSystemType, string userAccountEvent, string eventStatus )		
		{
			// Returns the recipient, subject, message and active state of the template for one
			// system type, account event and status.
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				DataSet ds = null;
				XmlTextReader reader = null;
				try
				{
					Type stringType = Type.GetType("System.String");
					Type boolType = Type.GetType("System.Boolean");
					// Construct DataSet.
					ds = new DataSet();
					DataTable dtEMailListenerTemplate = new DataTable();
					dtEMailListenerTemplate.Columns.Add("Recipient", stringType);
					dtEMailListenerTemplate.Columns.Add("Subject", stringType);
					dtEMailListenerTemplate.Columns.Add("Message", stringType);
					dtEMailListenerTemplate.Columns.Add("Active", boolType);			
					// Define array to contain the row value
					// Initialize all elements to its default values.
					object[] dr = new object[4];
					dr[0] = "";		// Recipient
					dr[1] = "";		// Subject
					dr[2] = "";		// Message
					// True only remains when no matching template is found. A matched template
					// with no active attribute gives false.
					dr[3] = true;	// Active
					reader = new XmlTextReader(m_ManagerFactory.XMLFileName);
					reader.XmlResolver = null;
					bool bEMailListener = false;
					bool bEMailSystemType = false;
					// bTemplateRead is set once and never cleared, while bTemplateFound lasts only
					// until the matching EMailTemplate end tag.
					bool bUserAccountEvent = false;
					bool bTemplateFound = false;
					bool bTemplateRead = false;
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (string.Compare(reader.Name, "EMailListener", true) == 0)
							{
								// Have reached the EMailListener element,
								// set bEMailListener flag..
								bEMailListener = true;
							}
							else if (string.Compare(reader.Name, eMailSystemType, true) == 0)
							{
								bEMailSystemType = true;
							}
							else if (string.Compare(reader.Name, userAccountEvent, true) == 0)
							{
								bUserAccountEvent = true;
							}
							else if (string.Compare(reader.Name, "EMailTemplate", true) == 0 && reader.HasAttributes)
							{
								// Get the event status
								//				<EMailTemplate status="Success" active="yes">
								reader.MoveToAttribute("status");
								// Status is compared ignoring case, so "Success" matches
								// "SUCCESS".
								if (string.Compare(reader.Value, eventStatus, true) == 0)
								{
									if (bEMailListener)
									{
										if (bEMailSystemType)
										{
											if (bUserAccountEvent)
											{
												bTemplateFound = true;
												bTemplateRead  = true;
												reader.MoveToAttribute("active");
												dr[3] = string.Compare(reader.Value, "yes", true) == 0;
												// The reader now sits on the active attribute, not
												// on the element. Continuing skips the child checks
												// below, and the next Read moves to the template's
												// first child.
												continue;
											}
										}
									}
								}
							}
							// Children are taken only while every flag is set, that is, inside the
							// matching template.
							if (bEMailListener)
							{
								if (bEMailSystemType)
								{
									if(bUserAccountEvent)
									{
										if(bTemplateRead)
										{
											if(bTemplateFound)
											{
												if (string.Compare(reader.Name, "Recipients", true) == 0)
												{
													// Only the first Recipient is returned. The helper
													// leaves the reader on that child, and the main loop
													// carries on from there.
													dr[0] = GetFirstRecipient(reader);
												}
												else if (string.Compare(reader.Name, "Subject", true) == 0)
												{
													// The helper consumes the text node. The loop then
													// sees the Subject end tag, which clears none of the
													// flags.
													dr[1] = GetTextValue(reader);
												}
												else if (string.Compare(reader.Name, "Message", true) == 0)
												{
													dr[2] = GetTextValue(reader);
												}
											} // if bTemplateFound
										} // if bTemplateRead
									} // if bUserAccountEvent
								} // if bEMailSystemType
							} // if bEMailListener
						} // if element
						else if (reader.NodeType == XmlNodeType.EndElement)
						{
							if (string.Compare(reader.Name, "EMailListener", true) == 0)
							{
								bEMailListener = false;
							}
							else if (string.Compare(reader.Name, eMailSystemType, true) == 0)
							{
								bEMailSystemType = false;
							}
							else if (string.Compare(reader.Name, userAccountEvent, true) == 0)
							{
								bUserAccountEvent = false;
							}
							else if (string.Compare(reader.Name, "EMailTemplate", true) == 0)
							{
								// Clearing here stops Subject and Message of later templates from
								// overwriting the values. Another matching template later in the
								// file would set it again.
								bTemplateFound = false;
							}
						} // else if end element
					} // while

					// Add row to data table.
					dtEMailListenerTemplate.Rows.Add(dr);

					// Add the data table to the dataset.
					ds.Tables.Add(dtEMailListenerTemplate);
				}
				catch (Exception ex)
				{
					DataAccessLayerException exp = new DataAccessLayerException(DALErrorCode.Unexpected, ex);
					exp.FireOnError();
					throw exp;
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
				return ds;
			}
		}

		#endregion // Public Methods

		#region Required Methods implementation from IDataManager
		/// <summary>
		/// Table name.
		/// </summary>
		public string TableName
		{
			get
			{
				// There is no backing table; the data lives in the XML file.
				return null;
			}
		}
		/// <summary>
		/// This method will not be implemented.
		/// </summary>
		/// <returns>Always null.</returns>
		public DataSet Find( int id )
		{
			return null;
		}
		/// <summary>
		/// This method will be, however, not implemented.
		/// </summary>
		/// <param name="parameters">Parameter Object</param>
		public void Insert(IDataManagerParameters parameters)
		{
		}
		/// <summary>
		/// This method will be, however, not implemented.
		/// </summary>
		/// <param name="id">Id of the record to be deleted.</param>
		public void Delete(int id)
		{
		}
		/// <summary>
		/// Updates the EMailListener configuration settings.
		/// </summary>
		/// <param name="parameters">Instance of DataManagerParameters</param>
		public void UpdateSettings( IDataManagerParameters parameters )
		{
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				try
				{
					// Load the config file.
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.XmlResolver = null;
					// The whole file is loaded, changed in memory and written back to the same
					// path.
					xmlDoc.Load(m_ManagerFactory.XMLFileName);
					// Update EMailListener element attributes - active.
					//<EMailListenerSection name="EMailListener" type="System.Configuration.NameValueSectionHandler" />
					//<EMailListener>
					//<MAPI active="no">
					//<GeneralSettings server="HostIP / Name" mailbox="Login ID" password="Password" fromName="From Name" fromAddress="From Address" />
					string strPath = "*/EMailListener/" + parameters["EMailSystemType"].ParameterValue;
					//<MAPI active="no">
					XmlElement xNode = (XmlElement)xmlDoc.SelectSingleNode(strPath);
					// The XPath's leading * matches any root, so EMailListener must sit directly
					// under it. Unlike the reader-based getters, the match is case-sensitive, so
					// EMailSystemType must equal the element name exactly. Active must be a boxed
					// bool.
					xNode.SetAttribute("active", ((bool)parameters["Active"].ParameterValue)?"yes":"no");

					// Update GeneralSettings element attributes - EMailSystemType related data.
					strPath = "*/EMailListener/" + parameters["EMailSystemType"].ParameterValue + "/GeneralSettings"; 
					//<MAPI active="no">
					//<GeneralSettings server="HostIP / Name" mailbox="Login ID" password="Password" fromName="From Name" fromAddress="From Address" />
					XmlElement xnGeneralSettings = (XmlElement)xmlDoc.SelectSingleNode(strPath);
					// MAPI writes mailbox and password, and SMTP writes serverUserName and
					// serverUserPassword. For any other type only the active attribute changes.
					// SetAttribute adds an attribute that is not already there.
					if (string.Compare((string)parameters["EMailSystemType"].ParameterValue, "MAPI", true) == 0)
					{
						xnGeneralSettings.SetAttribute("server", (string)parameters["Server"].ParameterValue);
						xnGeneralSettings.SetAttribute("mailbox", (string)parameters["Mailbox"].ParameterValue);
						xnGeneralSettings.SetAttribute("password", (string)parameters["Password"].ParameterValue);
						xnGeneralSettings.SetAttribute("fromName", (string)parameters["FromName"].ParameterValue);
						xnGeneralSettings.SetAttribute("fromAddress", (string)parameters["FromAddress"].ParameterValue);
					}
					else if (string.Compare((string)parameters["EMailSystemType"].ParameterValue, "SMTP", true) == 0)
					{
						xnGeneralSettings.SetAttribute("server", (string)parameters["Server"].ParameterValue);
                        xnGeneralSettings.SetAttribute("serverUserName", (string)parameters["ServerUserName"].ParameterValue);
                        xnGeneralSettings.SetAttribute("serverUserPassword", (string)parameters["ServerUserPassword"].ParameterValue);
						xnGeneralSettings.SetAttribute("fromName", (string)parameters["FromName"].ParameterValue);
						xnGeneralSettings.SetAttribute("fromAddress", (string)parameters["FromAddress"].ParameterValue);
					}

					// Save the xml config file with new attribute settings.
					xmlDoc.Save(m_ManagerFactory.XMLFileName);
				}
				catch (Exception ex)
				{
					DataAccessLayerException exp = new DataAccessLayerException(DALErrorCode.Unexpected, ex);
					exp.FireOnError();
					throw exp;
				}
			}
		}
		/// <summary>
		/// Updates the EMailListerner template.
		/// </summary>
		/// <param name="parameters">Instance of DataManagerParameters</param>
		public void UpdateTemplate(IDataManagerParameters parameters)
		{
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				try
				{
					// Load the config file.
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.XmlResolver = null;
					xmlDoc.Load(m_ManagerFactory.XMLFileName);
					//<EMailListener>
					//<MAPI active="no">
					//<UserSuspension>
					//<EMailTemplate status="Success" active="yes">
					//<Recipients>
					//<Recipient type="To" address="smtpAddr of the logged in user" />
					//</Recipients>
					//<Subject>Enter message subject here</Subject>
					//<Message>Enter message here</Message>
					//</EMailTemplate>

					// Update EMailListener element attributes - active.
					string strPath = "*/EMailListener/" + parameters["EMailSystemType"].ParameterValue + "/" + parameters["UserAccountEvent"].ParameterValue + "/EMailTemplate[@status=\"" + parameters["EventStatus"].ParameterValue + "\"]";
					// The status in this path must match exactly, including case, whereas
					// GetTemplate ignores case.
					XmlElement xNode = (XmlElement)xmlDoc.SelectSingleNode(strPath);					
					xNode.SetAttribute("active", ((bool)parameters["Active"].ParameterValue)?"yes":"no");
					// Get "Recipients/Recipient" nodes
					XmlNodeList xnRecipients = xNode.SelectNodes("Recipients/Recipient");					
					// Only the first Recipient's address is changed, matching GetFirstRecipient,
					// which reads only the first.
					XmlNode xnRecipient = xnRecipients[0];
					//<Recipient type="To" address="smtpAddr of the logged in user" />
					((XmlElement)xnRecipient).SetAttribute("address", parameters["Recipient"].ParameterValue.ToString());
					// Get "Subject" node
					XmlNode xnSubject = xNode.SelectSingleNode("Subject");
					// InnerText replaces all content of the node with one text node.
					xnSubject.InnerText = parameters["Subject"].ParameterValue.ToString();
					// Get "Message" node
					XmlNode xnMessage = xNode.SelectSingleNode("Message");
					xnMessage.InnerText = parameters["Message"].ParameterValue.ToString();
					// Save the xml config file with new attribute settings.
					xmlDoc.Save(m_ManagerFactory.XMLFileName);
				}
				catch (Exception ex)
				{
					DataAccessLayerException exp = new DataAccessLayerException(DALErrorCode.Unexpected, ex);
					exp.FireOnError();
					throw exp;
				}
			}
		}
		/// <summary>
		/// This method will not be implemented.
		/// </summary>
		/// <param name="parameters">Instance of DataManagerParameters</param>
		public void Update(IDataManagerParameters parameters)
		{
		}
		/// <summary>
		/// This method will not be implemented.
		/// </summary>
		/// <returns>Always null.</returns>
		public DataSet GetAll()
		{
			return null;
		}
		/// <summary>
		/// This method will not be implemented.
		/// </summary>
		/// <returns>NextId value.</returns>
		public int GetNextId()
		{
			return 0;
		}		
		#endregion // Required Methods implementation from IDataManager

		#region Private Methods
		/// <summary>
		/// Gets the first recipient node in the XML file.
		/// </summary>
		/// <param name="Reader">Reader pointing at the XML file.</param>
		/// <returns>String containing the first recipient address.</returns>
		private string GetFirstRecipient(XmlTextReader Reader)
		{
			string sResult = "";
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				try
				{
					// An empty <Recipients/> has no children and no end tag, so reading on would
					// run into the following siblings.
					if (!Reader.IsEmptyElement)
					{
						// Stops at the first child element and takes its address, or at the
						// Recipients end tag when there is no child. A child with no address gives
						// an empty string.
						while (Reader.Read())
						{
							if (Reader.NodeType == XmlNodeType.Element)
							{
								if (Reader.HasAttributes)
								{
									Reader.MoveToAttribute("address");
									sResult = Reader.Value;
								}
								break;
							}
							else if (Reader.NodeType == XmlNodeType.EndElement)
							{
								break;
							}
						}
					}
					// No recipient, return blank string
				}
				catch (Exception ex)
				{
					DataAccessLayerException exp = new DataAccessLayerException(DALErrorCode.Unexpected, ex);
					exp.FireOnError();
					throw exp;				
				}
			}
			return sResult;
		}
		/// <summary>
		/// Gets the text value in the Subject or Message node.
		/// </summary>
		/// <param name="Reader">Reader pointing at the XML file.</param>
		/// <returns>String containing the text.</returns>
		private string GetTextValue(XmlTextReader Reader)
		{
			string sResult = "";
			using (MethodTracer mt = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
			{
				try
				{
					// Same empty-element guard as GetFirstRecipient.
					if (!Reader.IsEmptyElement)
					{
						while (Reader.Read())
						{
							// Only a Text node counts. A CDATA section is passed over, and if it
							// is the only content the result is empty.
							if (Reader.NodeType == XmlNodeType.Text)
							{
								sResult = Reader.Value;
								break;
							}
							else if (Reader.NodeType == XmlNodeType.EndElement)
							{
								break;
							}
						}
					}
					// No text, return blank string
				}
				catch (Exception ex)
				{
					DataAccessLayerException exp = new DataAccessLayerException(DALErrorCode.Unexpected, ex);
					exp.FireOnError();
					throw exp;				
				}
			}
			return sResult;
		}
		#endregion // Private Methods
	}
}
