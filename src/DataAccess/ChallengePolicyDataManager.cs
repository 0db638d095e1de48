/*
 * Loads the challenge policy from the factory's XML file into a one-row DataSet and writes a new
 * policy back into that file. GetPolicy streams the file with XmlTextReader and copies known
 * attributes of the first ChallengePolicy element into a seven-slot row. Update loads the whole
 * document, rewrites the attributes from named parameters and saves it to the same path. Both
 * sides store booleans as "yes"/"no" and store the question-options update date as en-US text in
 * universal time, which GetPolicy turns back into local time.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Xml;
using Quariza.Utils.Diagnostics;

namespace Quariza.UAMS.DataAccess
{
    /// <summary>
    /// Reads and stores the challenge policy in the XML file.
    /// </summary>
    public class ChallengePolicyDataManager : BasePolicyDataManager
    {
        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="managerFactory"></param>
        public ChallengePolicyDataManager(IDataManagerFactory managerFactory) : base(managerFactory)
        {
        }

        /// <summary>
        /// GetPolicy - gets the challenge policy
        /// </summary>
        /// <returns>a DataSet of the policy</returns>
        public override DataSet GetPolicy()
        {
            // The tracer exists only when the trace switch is at Error level or above; otherwise
            // it is null, using on null does nothing, and the null checks below are needed.
            using (MethodTracer methodTracer = sm_TraceLevel.TraceError ? new MethodTracer(GetType(), new StackFrame()) : null)
            {
                // Local variables
                DataSet dataSet = null;
                // Declared outside the try so that finally can close the file even when parsing
                // throws.
                XmlTextReader reader = null;
                try
                {
                    dataSet = new DataSet();
                    DataTable dataTable = new DataTable();

                    // create the columns
                    dataTable.Columns.Add("UserChoosesQuestions", this.BoolType);
                    // Rows.Add assigns array items by position, so this column order fixes the
                    // rowArr indices below, from 0 for UserChoosesQuestions to 6 for the date.
                    dataTable.Columns.Add("NumberOfQuestions", this.IntType);
                    dataTable.Columns.Add("LimitNumberOfChallenges", this.BoolType);
                    dataTable.Columns.Add("MaxNumberOfChallenges", this.IntType);
                    dataTable.Columns.Add("ChallengeTimeInterval", this.IntType);
                    dataTable.Columns.Add("LockOutPeriod", this.IntType);
                    dataTable.Columns.Add("LastQuestionOptionsUpdateDate", this.DateType);

                    // create the row
                    Object[] rowArr = new Object[7];

                    // Scan for the policy
                    reader = new XmlTextReader(m_ManagerFactory.XMLFileName);
                    // With no resolver, external DTDs and entities are not fetched while reading.
                    reader.XmlResolver = null;

                    // If no ChallengePolicy element is found, the loop runs to end of file and the
                    // row is still added with every slot null, so the table always has one row.
                    while (reader.Read())
                    {
                        // An element with no attributes is passed over and the search goes on.
                        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "ChallengePolicy") && (reader.HasAttributes))
                        {
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                // Moving onto attribute i makes Name and Value refer to that
                                // attribute.
                                reader.MoveToAttribute(i);
                                string att = reader.Name;
                                // Names are matched case-sensitively, and unknown attributes are
                                // ignored.
                                if (att == "userChoosesQuestions")
                                {
                                    rowArr[0] = false;
                                    // The match ignores case, so "Yes" and "YES" give true; any
                                    // other text, "true" included, gives false.
                                    if (String.Compare(reader.Value, "yes", true) == 0)
                                    {
                                        rowArr[0] = true;
                                    }
                                }
                                else if (att == "numberOfQuestions")
                                {
                                    // int.Parse throws on an empty or non-numeric value, and the
                                    // catch below wraps that as Unexpected.
                                    rowArr[1] = int.Parse(reader.Value);
                                }
                                else if (att == "limitNumberOfChallenges")
                                {
                                    rowArr[2] = false;
                                    if (String.Compare(reader.Value, "yes", true) == 0)
                                    {
                                        rowArr[2] = true;
                                    }
                                }
                                else if (att == "maxNumberOfChallenges")
                                {
                                    rowArr[3] = int.Parse(reader.Value);
                                }
                                else if (att == "timeInterval")
                                {
                                    // The timeInterval attribute fills the ChallengeTimeInterval
                                    // column.
                                    rowArr[4] = int.Parse(reader.Value);
                                }
                                else if (att == "lockOutPeriod")
                                {
                                    rowArr[5] = int.Parse(reader.Value);
                                }
                                else if (att == "lastQuestionOptionsUpdateDate")
                                {
                                    // An empty value gets the fixed placeholder date below, while
                                    // a missing attribute leaves slot 6 null.
                                    if (reader.Value.Length > 0)
                                    {
                                        // The culture is fixed so that month-before-day text
                                        // written by Update reads the same on any machine.
                                        IFormatProvider culture = new System.Globalization.CultureInfo("en-US", false);
                                        DateTime dt = System.DateTime.Parse(reader.Value, culture);
                                        // Update stores the time in UTC; the parsed value has
                                        // unspecified kind, which ToLocalTime treats as UTC.
                                        rowArr[6] = dt.ToLocalTime();
                                    }
                                    else
                                    {
                                        rowArr[6] = new DateTime(1800, 1, 1);
                                    }
                                }
                            }
                            // Only the first matching element is read.
                            break;
                        }
                    }
                    dataTable.Rows.Add(rowArr);
                    dataSet.Tables.Add(dataTable);
                }
                catch (DataAccessLayerException dalException)
                {
                    throw dalException;
                }
                catch (Exception e)
                {
                    // Create exception and log it
                    DataAccessLayerException theException = new DataAccessLayerException
                        (DALErrorCode.Unexpected, e);
                    if (methodTracer != null)
                    {
                        methodTracer.TraceError(theException);
                    }
                    // Before throwing, notifies every subscriber added through
                    // ClassRegisterSubscriber.
                    theException.FireOnError();
                    throw theException;
                }
                finally
                {
                    // Releases the file on both success and failure.
                    if (reader != null)
                        reader.Close();
                }
                return dataSet;
            }

        }


        /// <summary>
        /// Update - update the challenge policy
        /// </summary>
        /// <param name="parameters">new challenge policy</param>
        public override void Update(IDataManagerParameters parameters)
        {
            // Nothing here is wrapped, so load, XPath and save errors reach the caller as they
            // are.
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(m_ManagerFactory.XMLFileName);
            // The path goes from a root element of any name to UserAccount and then
            // ChallengePolicy; if nothing matches, the cast gives null and the first SetAttribute
            // throws NullReferenceException.
            XmlElement challengePolicyElement = (XmlElement)document.SelectSingleNode("*/UserAccount/ChallengePolicy");

            string userChoosesQuestions = "no";
            // A missing key makes the indexer return null, and a value that is not a boxed bool
            // makes the cast throw.
            if ((bool)parameters["UserChoosesQuestions"].ParameterValue)
            {
                userChoosesQuestions = "yes";
            }
            challengePolicyElement.SetAttribute("userChoosesQuestions", userChoosesQuestions);

            challengePolicyElement.SetAttribute("numberOfQuestions", parameters["NumberOfQuestions"].ParameterValue.ToString());

            string limitNumberOfChallenges = "no";
            if ((bool)parameters["LimitNumberOfChallenges"].ParameterValue)
            {
                limitNumberOfChallenges = "yes";
            }
            challengePolicyElement.SetAttribute("limitNumberOfChallenges", limitNumberOfChallenges);

            challengePolicyElement.SetAttribute("maxNumberOfChallenges", parameters["MaxNumberOfChallenges"].ParameterValue.ToString());

            // Written as timeInterval, the attribute that GetPolicy loads into
            // ChallengeTimeInterval.
            challengePolicyElement.SetAttribute("timeInterval", parameters["TimeInterval"].ParameterValue.ToString());

            challengePolicyElement.SetAttribute("lockOutPeriod", parameters["LockOutPeriod"].ParameterValue.ToString());

            // The date is rewritten only when this flag is true; otherwise the stored date stays
            // and QuestionOptionsLastUpdateDate is not read.
            if ((bool)parameters["QuestionOptionsUpdated"].ParameterValue)
            {
                DateTime lastDate = (DateTime)parameters["QuestionOptionsLastUpdateDate"].ParameterValue;
                IFormatProvider culture = new System.Globalization.CultureInfo("en-US", false);
                // Writes UTC in en-US general format, so fractional seconds are dropped; GetPolicy
                // reverses this conversion.
                challengePolicyElement.SetAttribute("lastQuestionOptionsUpdateDate", lastDate.ToUniversalTime().ToString(culture));
            }

            // commit changes
            document.Save(m_ManagerFactory.XMLFileName);
        }


    }
}
