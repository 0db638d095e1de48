/*
 * Reads and edits work order templates kept in the XML file named by the factory's XMLFileName.
 * GetWorkOrderTemplate streams the file with an XmlTextReader to find the template for an event
 * and status and returns a one-row DataSet or null. On a miss it may append a default template to
 * the file and read again. Update loads the whole file as an XmlDocument, rewrites one template
 * found by XPath and saves the file. Failures in these paths are wrapped in a
 * DataAccessLayerException with code Unexpected, whose error event is fired before it is thrown.
 */
using System;
using System.Data; 
using System.Xml;
using System.Diagnostics;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
	/// <summary>
	/// Data manager for the work order templates stored in the XML configuration file.
	/// </summary>
    public class WorkOrderTemplateDataManager : IWorkOrderTemplateDataManager
	{
        #region "Fields"

        // Trace switches:
        private static TraceSwitch sm_TraceLevel = new TraceSwitch("DataAccessLayer", "Tracing switch for the Data Access Layer");

        /// <summary>
        /// Supplies the XML file name for every read and write; set only by the constructor.
        /// </summary>
        protected IDataManagerFactory m_ManagerFactory;
		#endregion

		#region "Constructor(s)"

        public WorkOrderTemplateDataManager(IDataManagerFactory managerFactory)
        {
            using (MethodTracer tracer = sm_TraceLevel.TraceError ? new MethodTracer(this.GetType(), new StackFrame()) : null)
            {
                // A null factory is rejected here, because every XML operation dereferences it for
                // the file name.
                if (managerFactory == null)
                {
                    DataAccessLayerException exception = new DataAccessLayerException(DALErrorCode.UnexpectedNullReference);
                    if (tracer != null)
                        tracer.TraceError(exception);
                    throw exception;
                }
                m_ManagerFactory = managerFactory;
            }
        }

        #endregion "Constructor(s)"

        /// <summary>
        /// Matches a WorkOrderTemplate whose status attribute equals eventStatus, inside an element
        /// named userAccountEvent, inside TrackItListener, all compared ignoring case. Three flags
        /// track that nesting: start tags set them and matching end tags clear them. Fields are
        /// captured only while all three flags are set. Returns null when no child element of a
        /// matching template was read.
        /// </summary>
        private DataSet GetWorkOrderTemplateIfExists(string userAccountEvent, string eventStatus)
        {
            using ( sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
            {
                DataSet dataset=null;

                bool found = false;
				
                Type boolType = Type.GetType("System.Boolean");
                Type stringType = Type.GetType("System.String");
                Type doubleType = Type.GetType("System.Double");

                dataset=new DataSet();

                // Creates the table
                DataTable workOrderTemplate = new DataTable();

                //add the column defs
                //know order required for getting data from record.
                workOrderTemplate.Columns.Add("Requestor",   stringType);
                workOrderTemplate.Columns.Add("AssignedTechnician",        stringType);
                workOrderTemplate.Columns.Add("Priority",         stringType);
                workOrderTemplate.Columns.Add("Type",       stringType);
                workOrderTemplate.Columns.Add("SubType",      stringType);
                workOrderTemplate.Columns.Add("Category",     stringType);
                workOrderTemplate.Columns.Add("Summary",   stringType);
                workOrderTemplate.Columns.Add("Description",       stringType);
                workOrderTemplate.Columns.Add("Hours",    doubleType);
                workOrderTemplate.Columns.Add("Resolution",        stringType);
                workOrderTemplate.Columns.Add("UserAccountEvent",  stringType);
                workOrderTemplate.Columns.Add("EventStatus", stringType);
                workOrderTemplate.Columns.Add("Active",    boolType);
                // The fourteen columns are filled by position from tempRecord, so its defaults
                // follow this order: index 8 is Hours, which stays 0 unless read. Indexes 10 and
                // 11 echo the requested event and status, 12 is Active and 13 is
                // RequestorFallback.
                workOrderTemplate.Columns.Add("RequestorFallback", stringType);

                //Temporary record var.
                object[] tempRecord= {"","","","","","","","",0.0000d,"",userAccountEvent,eventStatus,true,""};

                XmlTextReader reader;
                reader=new XmlTextReader( m_ManagerFactory.XMLFileName);
                try
                {
                    // With a null resolver the reader does not fetch external resources, such as a
                    // DTD the file refers to.
                    reader.XmlResolver = null;

                    bool processWorkOrderTemplate = false;
                    bool foundUserAccountEvent = false;
                    bool foundEventStatus = false;

                    while(reader.Read())
                    {
                        if(reader.NodeType==XmlNodeType.Element) 
                        {    
                            if(string.Compare(reader.Name, "TrackItListener", true)==0)  //found UAMS TrackItListener element
                            {
                                processWorkOrderTemplate = true;
                            }
                            // The event element is recognised anywhere in the file; only the
                            // combined check below ties it to being inside TrackItListener.
                            if(string.Compare(reader.Name, userAccountEvent, true)==0)  //found UAMS event element
                            {
                                foundUserAccountEvent = true;
                            }
                            if(string.Compare(reader.Name,"WorkOrderTemplate", true)==0 && reader.HasAttributes)
                            {
                                // When the attribute exists, the reader moves onto it and
                                // reader.Value is the status text; the comparison ignores case, so
                                // Misuse matches misuse.
                                reader.MoveToAttribute("status");
                                if(string.Compare(reader.Value, eventStatus, true)==0)//found UAMS event status attribute
                                {
                                    foundEventStatus = true;
                                    reader.MoveToAttribute("active");
                                    // Active becomes true only for yes, ignoring case; no or any
                                    // other text gives false.
                                    tempRecord[12] = string.Compare(reader.Value,"yes", true) == 0;
                                    // Skipping the rest of the body keeps the template element
                                    // itself from setting found, so only its child elements can.
                                    continue;
                                }
                            }
                            if(processWorkOrderTemplate && foundUserAccountEvent && foundEventStatus)
                            {
                                // Any element inside the matching template sets this, including
                                // names not listed below, so a single child is enough to produce a
                                // row.
                                found = true;

                                if(string.Compare(reader.Name,"Requestor", true)==0)
                                {
                                    reader.MoveToAttribute("fallback");
                                    // When the fallback attribute is missing the reader does not move,
                                    // and this takes the empty value of the Requestor element.
                                    tempRecord[13] = reader.Value;
                                    // MoveToElement returns from the attribute to the Requestor
                                    // element, so GetTextValue sees that element's empty state and
                                    // reads its content.
                                    reader.MoveToElement();
                                    tempRecord[0] = GetTextValue(reader);
                                }
                                else if(string.Compare(reader.Name,"AssignedTechnician", true)==0)
                                {
                                    tempRecord[1] = GetTextValue(reader);
                                }
                                else if(string.Compare(reader.Name,"Priority", true)==0)
                                {
                                    tempRecord[2] = GetTextValue(reader);
                                }
                                else if(string.Compare(reader.Name,"Type", true)==0)
                                {
                                    tempRecord[3] = GetTextValue(reader);
                                }
                                else if(string.Compare(reader.Name,"SubType", true)==0)
                                {
                                    tempRecord[4] = GetTextValue(reader);
                                }
                                else if(string.Compare(reader.Name,"Category", true)==0)
                                {
                                    tempRecord[5] = GetTextValue(reader);
                                }
                                else if(string.Compare(reader.Name,"Summary", true)==0)
                                {
                                    tempRecord[6] = GetTextValue(reader);
                                }
                                else if(string.Compare(reader.Name,"Description", true)==0)
                                {
                                    tempRecord[7] = GetTextValue(reader);
                                }
                                else if(string.Compare(reader.Name,"Hours", true)==0)
                                {
                                    // An empty or self-closing Hours element gives 0; other text
                                    // goes through double.Parse in the current culture, and text
                                    // that does not parse throws, which GetWorkOrderTemplate
                                    // wraps.
                                    string hours = GetTextValue(reader);
                                    if ( hours.Length > 0 )
                                        tempRecord[8] = double.Parse(hours);
                                    else
                                        tempRecord[8] = 0;
                                }
                                else if(string.Compare(reader.Name,"Resolution", true)==0)
                                {
                                    tempRecord[9] = GetTextValue(reader);
                                }
                            }
                        }
                        // End tags clear their flag so fields after a template, event or listener
                        // closes are not captured; the end tags of child fields also arrive here,
                        // left by GetTextValue, but match no flag.
                        if(reader.NodeType == XmlNodeType.EndElement)
                        {
                            if(string.Compare(reader.Name,"TrackItListener", true)==0)
                            {
                                processWorkOrderTemplate = false;
                            }
                            if(string.Compare(reader.Name,userAccountEvent, true)==0)
                            {
                                foundUserAccountEvent = false;
                            }
                            if(string.Compare(reader.Name,"WorkOrderTemplate", true) == 0)
                            {
                                foundEventStatus = false;
                            }
                        }
                    }
                }
                finally
                {
                    reader.Close();
                }
                
                // When several templates match, later ones overwrite the same slots, so the row
                // holds the last value read for each field.
                if(found)
                {
                    workOrderTemplate.Rows.Add( tempRecord );
                    dataset.Tables.Add(workOrderTemplate);
                }
                else
                {
                    dataset= null;
                }

                return dataset;
            }
        }

        /// <summary>
        /// Writes a default template only for event OnPasswordReset, case ignored, with status
        /// exactly misuse, case sensitive; any other pair leaves the file untouched, and the second
        /// lookup in GetWorkOrderTemplate again returns null.
        /// </summary>
        private void AddWorkOrderTemplate(string userAccountEvent, string eventStatus)
        {
            using ( sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
            {
                // Need to create the WorkOrderTemplate.
                if (string.Compare(userAccountEvent, "OnPasswordReset", true)==0 && string.Compare(eventStatus, "misuse") == 0) 
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(m_ManagerFactory.XMLFileName);

                    XmlElement workOrderTemplate = doc.CreateElement("WorkOrderTemplate");
                    XmlAttribute status = doc.CreateAttribute("status"); status.Value = "misuse";
                    XmlAttribute active = doc.CreateAttribute("active"); active.Value = "yes";
                    workOrderTemplate.Attributes.Append(status);
                    workOrderTemplate.Attributes.Append(active);

                    // The Requestor holds the literal text %UserName% and a fallback attribute,
                    // which the reader stores as RequestorFallback.
                    XmlElement requestor = doc.CreateElement("Requestor"); requestor.InnerText = "%UserName%";
                    XmlAttribute fallback = doc.CreateAttribute("fallback"); fallback.Value = "PasswordReset";
                    requestor.Attributes.Append(fallback);
                    // Elements created without text are saved self-closing and read back as empty
                    // strings; no Hours or Resolution elements are added, so this template reads
                    // back with Hours 0 and an empty Resolution.
                    XmlElement assignedTechnician = doc.CreateElement("AssignedTechnician");
                    XmlElement priority = doc.CreateElement("Priority");
                    XmlElement type = doc.CreateElement("Type");
                    XmlElement subType = doc.CreateElement("SubType");
                    XmlElement category = doc.CreateElement("Category");
                    XmlElement summary = doc.CreateElement("Summary"); summary.InnerText = "Password Reset misuse";
                    XmlElement description = doc.CreateElement("Description"); description.InnerText = "The windows account %UserName% was locked out of Password Reset because the user reached the maximun number of times a user can re-set his password in one day period.";

                    workOrderTemplate.AppendChild(requestor);
                    workOrderTemplate.AppendChild(assignedTechnician);
                    workOrderTemplate.AppendChild(priority);
                    workOrderTemplate.AppendChild(type);
                    workOrderTemplate.AppendChild(subType);
                    workOrderTemplate.AppendChild(category);
                    workOrderTemplate.AppendChild(summary);
                    workOrderTemplate.AppendChild(description);

                    // This XPath is case-sensitive and starts at a configuration root; if the path
                    // is absent the result is null, the next line throws, and GetWorkOrderTemplate
                    // wraps the error.
                    XmlNode onPasswordReset = doc.SelectSingleNode("configuration/TrackItListener/OnPasswordReset");
                    onPasswordReset.AppendChild(workOrderTemplate);

                    doc.Save(m_ManagerFactory.XMLFileName);
                }
            }
        }

		/// <summary>
		/// Looks the template up and, on a miss, asks AddWorkOrderTemplate for the default one and
		/// looks again; the second result may still be null and is returned as is. For
		/// OnPasswordReset with misuse, the first call on a file lacking it writes the template and
		/// returns its row.
		/// </summary>
		public DataSet GetWorkOrderTemplate(string userAccountEvent, string eventStatus)
		{
            using ( sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
            {
                DataSet workOrderTemplateDetails = null;

                try
                {
                   
                    workOrderTemplateDetails = this.GetWorkOrderTemplateIfExists(userAccountEvent, eventStatus);

                    if ( workOrderTemplateDetails == null )
                    {
                        AddWorkOrderTemplate(userAccountEvent, eventStatus);

                        workOrderTemplateDetails = this.GetWorkOrderTemplateIfExists(userAccountEvent, eventStatus);
                    }
                }
                catch ( Exception exception )
                {
                    // Failures from the helpers, including a DataAccessLayerException already
                    // raised by GetTextValue, are wrapped again here with code Unexpected.
                    DataAccessLayerException wrapper = new DataAccessLayerException(DALErrorCode.Unexpected,exception);
                    wrapper.FireOnError();
                    throw wrapper;
                }

                return workOrderTemplateDetails;
            }
		}

		#region "IDataManager Members"

        public string TableName
        {
            get { return  null; }
        }

        public DataSet Find(int id)
		{
			return null;
		}

		public void Insert(IDataManagerParameters parameters)
		{
            
		}

		public void Delete(int id)
		{
           
		}

		/// <summary>
		/// Rewrites one existing template from the parameters, which must include UserAccountEvent,
		/// EventStatus, Active and the eight text fields; Hours and Resolution are used only for
		/// status success.
		/// </summary>
		public void Update(IDataManagerParameters parameters)
		{
            using ( sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(m_ManagerFactory.XMLFileName);
                    string xpath="*/TrackItListener/" + parameters["UserAccountEvent"].ParameterValue + "/WorkOrderTemplate[@status=\"" + parameters["EventStatus"].ParameterValue+ "\"]";

                    // With no matching template this is null and the next line throws, which the
                    // catch below wraps.
                    XmlElement xEl = (XmlElement)doc.SelectSingleNode(xpath);
                    // Active must hold a boxed bool; it is stored as yes or no, which the reader
                    // maps back to true or false.
                    xEl.SetAttribute("active", (bool) parameters["Active"].ParameterValue ? "yes" : "no");

                    // Each child element must already exist, since SelectSingleNode returns null
                    // otherwise and setting InnerText then throws.
                    XmlNode requestor=xEl.SelectSingleNode("Requestor");
                    requestor.InnerText = parameters["Requestor"].ParameterValue.ToString();

                    XmlNode assignedTechnician=xEl.SelectSingleNode("AssignedTechnician");
                    assignedTechnician.InnerText = parameters["AssignedTechnician"].ParameterValue.ToString();

                    XmlNode priority=xEl.SelectSingleNode("Priority");
                    priority.InnerText = parameters["Priority"].ParameterValue.ToString();

                    XmlNode type=xEl.SelectSingleNode("Type");
                    type.InnerText = parameters["Type"].ParameterValue.ToString();

                    XmlNode subType=xEl.SelectSingleNode("SubType");
                    subType.InnerText = parameters["SubType"].ParameterValue.ToString();

                    XmlNode category=xEl.SelectSingleNode("Category");
                    category.InnerText = parameters["Category"].ParameterValue.ToString();

                    XmlNode summary=xEl.SelectSingleNode("Summary");
                    summary.InnerText = parameters["Summary"].ParameterValue.ToString();

                    XmlNode description=xEl.SelectSingleNode("Description");
                    description.InnerText = parameters["Description"].ParameterValue.ToString();

                    // Only status exactly success updates Hours and Resolution; Hours must exist,
                    // while a missing Resolution is skipped.
                    if (parameters["EventStatus"].ParameterValue.ToString()=="success")
                    {
                        XmlNode hours=xEl.SelectSingleNode("Hours");
                        hours.InnerText = parameters["Hours"].ParameterValue.ToString();

                        XmlNode resolution=xEl.SelectSingleNode("Resolution");

                        if(resolution != null)
                        {
                            resolution.InnerText = parameters["Resolution"].ParameterValue.ToString();
                        }
                    }

                    // The save comes after every field is set, so a failure partway through leaves
                    // the file on disk unchanged.
                    doc.Save(m_ManagerFactory.XMLFileName);
                }
                catch ( Exception exception )
                {
                    DataAccessLayerException wrapper = new DataAccessLayerException(DALErrorCode.Unexpected,exception);
                    wrapper.FireOnError();
                    throw wrapper;
                }
            }
		}

		public DataSet GetAll()
		{
			return null;
		}

		public int GetNextId()
		{
			return 0;
		}
		#endregion

        /// <summary>
        /// Returns the first text node inside the current element, or an empty string when the
        /// element is self-closing or closes before any text. It advances the shared reader,
        /// leaving it on that text or on the element's end tag, and the caller's loop continues
        /// from there.
        /// </summary>
        private string GetTextValue(XmlTextReader Reader)
        {
            string result = "";

            using ( sm_TraceLevel.TraceError ? new MethodTracer( this.GetType(), new StackFrame() ) : null )
            {
                try
                {
                    // A self-closing element has no end tag, so reading forward here would run
                    // into the content of the following elements.
                    if (!Reader.IsEmptyElement)
                        while (Reader.Read())
                        {
                            if (Reader.NodeType == XmlNodeType.Text)
                            {
                                result = Reader.Value;
                                break;
                            }
                            else if (Reader.NodeType == XmlNodeType.EndElement)
                            {
                                break;
                            }
                        }
                }

                catch ( Exception exception )
                {
                    DataAccessLayerException wrapper = new DataAccessLayerException(DALErrorCode.Unexpected,exception);
                    wrapper.FireOnError();
                    throw wrapper;
                }
            }

            return result;
        }

    }
}
