/*
 * Tests the XML-backed data managers. Each test copies the two shipped config files into a new
 * temporary folder and points a DataManagerFactory at the copies through xmlFileName and
 * serviceXMLFileName. Most tests write through a manager's Update method and check that its Get
 * method reads the same values back. Others remove nodes from a copy before the manager is created
 * and check that the missing entries come back with defaults and are written into the file. xUnit
 * builds a new instance for each test, so the constructor and Dispose run around every test.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using Xunit;
using static Quariza.UAMS.DataAccess.Tests.TestFiles;

namespace Quariza.UAMS.DataAccess.Tests
{
	/// <summary>
	/// Each test works on its own copies of the shipped src/Config files.
	/// </summary>
	public class XmlDataManagerTests : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly string m_XmlFileName;
		private readonly string m_ServiceXmlFileName;
		private readonly DataManagerFactory m_Factory;

		public XmlDataManagerTests()
		{
			Directory.CreateDirectory(m_Folder);
			m_XmlFileName = Path.Combine(m_Folder, "UAMS.exe.config");
			m_ServiceXmlFileName = Path.Combine(m_Folder, "AccountManagementService.exe.config");
			string shipped = Path.Combine(Metadata("RepositoryRoot"), "src", "Config");
			File.Copy(Path.Combine(shipped, "UAMS.exe.config"), m_XmlFileName);
			File.Copy(Path.Combine(shipped, "AccountManagementService.exe.config"), m_ServiceXmlFileName);
			m_Factory = new DataManagerFactory(new TestConfiguration(string.Format(
				"<GeneralSettings source='External' databaseType='SqlServer' connectionString='x' shareConnection='no' xmlFileName='{0}' serviceXMLFileName='{1}' />",
				m_XmlFileName, m_ServiceXmlFileName)));
		}

		public void Dispose()
		{
			// The factory is disposed before the folder is deleted.
			m_Factory.Dispose();
			Directory.Delete(m_Folder, true);
		}

		private T Manager<T>(DataManagerType managerType)
		{
			// Throws InvalidCastException if the created manager does not implement T.
			return (T)m_Factory.CreateDataManager(managerType);
		}

		private static DataRow Row(DataSet dataSet)
		{
			// Takes the first row of the first table and throws if there is none. Tests that
			// expect no result check for null instead of calling this.
			return dataSet.Tables[0].Rows[0];
		}

		/// <summary>
		/// Every XPath must match a node, or the call throws. The edited file is saved over the
		/// copy before any manager reads it.
		/// </summary>
		private static void RemoveNodes(string fileName, params string[] xpaths)
		{
			XmlDocument document = new XmlDocument();
			document.Load(fileName);
			foreach (string xpath in xpaths)
			{
				XmlNode node = document.SelectSingleNode(xpath);
				node.ParentNode.RemoveChild(node);
			}
			document.Save(fileName);
		}

		[Fact]
		public void ChallengePolicyReadsBackWhatUpdateWrote()
		{
			IPolicyDataManager policy = Manager<IPolicyDataManager>(DataManagerType.ChallengePolicy);
			DataRow shipped = Row(policy.GetPolicy());
			Assert.Equal(false, shipped["UserChoosesQuestions"]);
			Assert.Equal(3, shipped["NumberOfQuestions"]);
			// DateTime equality compares ticks only and ignores Kind, so the Local kind of the
			// updated value does not affect the later comparison.
			Assert.Equal(new DateTime(1800, 1, 1), shipped["LastQuestionOptionsUpdateDate"]);
			DateTime updated = new DateTime(2026, 11, 2, 3, 4, 5, DateTimeKind.Local);

			policy.Update(Parameters("UserChoosesQuestions", true, "NumberOfQuestions", 5, "LimitNumberOfChallenges", false,
				"MaxNumberOfChallenges", 7, "TimeInterval", 12, "LockOutPeriod", 48, "QuestionOptionsUpdated", true,
				"QuestionOptionsLastUpdateDate", updated));

			DataRow row = Row(policy.GetPolicy());
			// The read-back has seven columns in this order. QuestionOptionsUpdated has no column
			// of its own, and the last column holds QuestionOptionsLastUpdateDate.
			Assert.Equal(new object[] { true, 5, false, 7, 12, 48, updated }, row.ItemArray);
		}

		[Fact]
		public void UsagePolicyReadsBackWhatUpdateWroteWithUnlimitedAsZero()
		{
			IPolicyDataManager policy = Manager<IPolicyDataManager>(DataManagerType.PasswordResetUsagePolicy);
			// The columns are MaxNumberOfResets, TimeInterval and LockOutPeriod.
			Assert.Equal(new object[] { 0, 24, 24 }, Row(policy.GetPolicy()).ItemArray);

			policy.Update(Parameters("MaxNumberOfResets", 5, "TimeInterval", 12, "LockOutPeriod", 6));
			Assert.Equal(new object[] { 5, 12, 6 }, Row(policy.GetPolicy()).ItemArray);

			// A limit of 0 is stored in the file as "Unlimited" and reads back as 0.
			policy.Update(Parameters("MaxNumberOfResets", 0, "TimeInterval", 12, "LockOutPeriod", 6));
			Assert.Contains("maxNumberOfResets=\"Unlimited\"", File.ReadAllText(m_XmlFileName));
			Assert.Equal(new object[] { 0, 12, 6 }, Row(policy.GetPolicy()).ItemArray);
		}

		[Fact]
		public void UsagePolicyIsAddedWhenTheFileHasNone()
		{
			// Both the element and its configSections declaration are removed. The manager must
			// then restore both when it creates the policy.
			RemoveNodes(m_XmlFileName, "configuration/UserAccount/UsagePolicy", "configuration/configSections/sectionGroup/section[@name='UsagePolicy']");
			IPolicyDataManager policy = Manager<IPolicyDataManager>(DataManagerType.PasswordResetUsagePolicy);

			Assert.Equal(new object[] { 0, 24, 24 }, Row(policy.GetPolicy()).ItemArray);

			XmlDocument document = new XmlDocument();
			document.Load(m_XmlFileName);
			Assert.Equal("Unlimited", document.SelectSingleNode("configuration/UserAccount/UsagePolicy/@maxNumberOfResets").Value);
			Assert.NotNull(document.SelectSingleNode("configuration/configSections/sectionGroup[@name='UserAccount']/section[@name='UsagePolicy']"));
		}

		[Fact]
		public void LoggingPolicyReadsBackWhatUpdateWrote()
		{
			IPolicyDataManager policy = Manager<IPolicyDataManager>(DataManagerType.LoggingPolicy);
			// The columns are the three trace switch levels, LogFileActive and the trace file
			// name. The update leaves the file name unchanged.
			Assert.Equal(new object[] { 1, 1, 1, false, "AccountManagementService.trace" }, Row(policy.GetPolicy()).ItemArray);

			policy.Update(Parameters("MethodTraceLevel", 4, "AccountManagement", 3, "AccountManagementService", 2, "LogFileActive", true));

			Assert.Equal(new object[] { 4, 3, 2, true, "AccountManagementService.trace" }, Row(policy.GetPolicy()).ItemArray);
		}

		[Fact]
		public void MissingSwitchesAndLogDestinationAreAddedWithATraceFileNamedAfterTheServiceFile()
		{
			RemoveNodes(m_ServiceXmlFileName, "*/system.diagnostics/switches/add[@name='AccountManagement']", "*/Diagnostics/TracingDestinations/Destination");
			IPolicyDataManager policy = Manager<IPolicyDataManager>(DataManagerType.LoggingPolicy);

			DataRow row = Row(policy.GetPolicy());

			// When the destination is missing, the trace file name is a full path in the service
			// config's own folder. The shipped file holds only the bare name.
			Assert.Equal(new object[] { 1, 1, 1, false, Path.Combine(m_Folder, "AccountManagementService.trace") }, row.ItemArray);
			Assert.Contains("name=\"AccountManagement\"", File.ReadAllText(m_ServiceXmlFileName));
		}

		[Fact]
		public void WorkOrderTemplateReadsBackWhatUpdateWrote()
		{
			IWorkOrderTemplateDataManager templates = Manager<IWorkOrderTemplateDataManager>(DataManagerType.WorkOrderTemplate);
			DataRow shipped = Row(templates.GetWorkOrderTemplate("OnPasswordReset", "success"));
			Assert.Equal("%UserName%", shipped["Requestor"]);
			Assert.Equal("PasswordReset", shipped["RequestorFallback"]);

			templates.Update(Parameters("UserAccountEvent", "OnPasswordReset", "EventStatus", "success", "Active", false,
				"Requestor", "helpdesk", "AssignedTechnician", "tech", "Priority", "High", "Type", "Account", "SubType", "Password",
				"Category", "Security", "Summary", "Reset", "Description", "Reset by %UserName%", "Hours", 0.5, "Resolution", "Done"));

			// The read-back ends with the key columns, Active and RequestorFallback. The update
			// does not change RequestorFallback.
			Assert.Equal(new object[] { "helpdesk", "tech", "High", "Account", "Password", "Security", "Reset", "Reset by %UserName%",
				0.5, "Done", "OnPasswordReset", "success", false, "PasswordReset" },
				Row(templates.GetWorkOrderTemplate("OnPasswordReset", "success")).ItemArray);
		}

		[Fact]
		public void OnlyTheMisuseTemplateIsAddedByDefaultWithItsFallback()
		{
			IWorkOrderTemplateDataManager templates = Manager<IWorkOrderTemplateDataManager>(DataManagerType.WorkOrderTemplate);

			// A template that is not in the file comes back as null rather than an empty DataSet.
			Assert.Null(templates.GetWorkOrderTemplate("OnPasswordReset", "failed"));
			DataRow misuse = Row(templates.GetWorkOrderTemplate("OnPasswordReset", "misuse"));

			Assert.Equal("%UserName%", misuse["Requestor"]);
			Assert.Equal("PasswordReset", misuse["RequestorFallback"]);
			Assert.Equal("Password Reset misuse", misuse["Summary"]);
			Assert.Equal(true, misuse["Active"]);
			Assert.Equal(0.0, misuse["Hours"]);
		}

		[Fact]
		public void EMailTemplateReadsBackWhatUpdateWrote()
		{
			IEMailListenerDataManager listener = Manager<IEMailListenerDataManager>(DataManagerType.EMailListener);
			Assert.Equal(new object[] { "", "Password reset failed", "The password of %UserName% could not be reset.", true },
				Row(listener.GetTemplate("SMTP", "OnPasswordReset", "failed")).ItemArray);

			listener.UpdateTemplate(Parameters("EMailSystemType", "SMTP", "UserAccountEvent", "OnPasswordReset", "EventStatus", "failed",
				"Active", false, "Recipient", "helpdesk@example.com", "Subject", "Reset failed", "Message", "Call the help desk."));

			Assert.Equal(new object[] { "helpdesk@example.com", "Reset failed", "Call the help desk.", false },
				Row(listener.GetTemplate("SMTP", "OnPasswordReset", "failed")).ItemArray);
			// Templates are kept per e-mail system, so the SMTP update leaves the MAPI template as
			// shipped.
			Assert.Equal("Password reset failed", Row(listener.GetTemplate("MAPI", "OnPasswordReset", "failed"))["Subject"]);
		}

		[Fact]
		public void MapiAndSmtpSettingsKeepTheirOwnAttributes()
		{
			IEMailListenerDataManager listener = Manager<IEMailListenerDataManager>(DataManagerType.EMailListener);

			listener.UpdateSettings(Parameters("EMailSystemType", "MAPI", "Active", true, "Server", "exchange", "Mailbox", "uams",
				"Password", "secret", "FromName", "UAMS", "FromAddress", "uams@example.com"));
			listener.UpdateSettings(Parameters("EMailSystemType", "SMTP", "Active", false, "Server", "smtp.example.com",
				"ServerUserName", "relay", "ServerUserPassword", "relaypass", "FromName", "Reset", "FromAddress", "reset@example.com"));

			// The columns are Server, ServerUserName, ServerUserPassword, Mailbox, Password,
			// FromName, FromAddress, EMailSystemType and Active. An attribute that the system does
			// not use reads back as an empty string.
			Assert.Equal(new object[] { "exchange", "", "", "uams", "secret", "UAMS", "uams@example.com", "MAPI", true },
				Row(listener.GetSettings("MAPI")).ItemArray);
			Assert.Equal(new object[] { "smtp.example.com", "relay", "relaypass", "", "", "Reset", "reset@example.com", "SMTP", false },
				Row(listener.GetSettings("SMTP")).ItemArray);
		}
	}
}
