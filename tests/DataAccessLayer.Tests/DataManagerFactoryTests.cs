/*
 * Checks what DataManagerFactory creates from the general settings. For SqlServer each
 * DataManagerType gives its own manager class. For a database type without SQL managers the table
 * managers are null while the challenge policy manager is still created.
 */
using System;
using Xunit;

namespace Quariza.UAMS.DataAccess.Tests
{
	public class DataManagerFactoryTests
	{
		[Fact]
		public void EachManagerTypeGivesItsManager()
		{
			using (DataManagerFactory factory = new DataManagerFactory(new TestConfiguration(
				"<GeneralSettings source='External' databaseType='SqlServer' connectionString='Data Source=127.0.0.1,1' shareConnection='no' xmlFileName='a.config' serviceXMLFileName='b.config' />")))
			{
				// shareConnection='no' shows up as ReleaseConnection true, and both file names
				// pass through unchanged.
				Assert.True(factory.ReleaseConnection);
				Assert.Equal("a.config", factory.XMLFileName);
				Assert.Equal("b.config", factory.ServiceXMLFileName);
				Assert.IsType<SqlServerUserAccountDataManager>(factory.CreateDataManager(DataManagerType.UserAccount));
				Assert.IsType<SqlServerUserAccountHistoryDataManager>(factory.CreateDataManager(DataManagerType.UserAccountHistory));
				Assert.IsType<SqlServerQuestionDataManager>(factory.CreateDataManager(DataManagerType.Question));
				Assert.IsType<SqlServerQuestionAnswerDataManager>(factory.CreateDataManager(DataManagerType.QuestionAnswer));
				Assert.IsType<ChallengePolicyDataManager>(factory.CreateDataManager(DataManagerType.ChallengePolicy));
				Assert.IsType<PasswordResetPolicyDataManager>(factory.CreateDataManager(DataManagerType.PasswordResetUsagePolicy));
				Assert.IsType<LoggingPolicyDataManager>(factory.CreateDataManager(DataManagerType.LoggingPolicy));
				Assert.IsType<WorkOrderTemplateDataManager>(factory.CreateDataManager(DataManagerType.WorkOrderTemplate));
				Assert.IsType<EMailListenerDataManager>(factory.CreateDataManager(DataManagerType.EMailListener));
				// TableName, here PR_UserAccount, is also the key the next-id test of
				// SqlServerDataManagerTests uses in TI_IdGenerator.
				Assert.Equal("PR_UserAccount", factory.CreateDataManager(DataManagerType.UserAccount).TableName);
			}
		}

		[Fact]
		public void ADatabaseTypeWithoutManagersGivesNoSqlManager()
		{
			using (DataManagerFactory factory = new DataManagerFactory(new TestConfiguration(
				"<GeneralSettings source='External' databaseType='Access' connectionString='x' shareConnection='no' />")))
			{
				Assert.Null(factory.CreateDataManager(DataManagerType.UserAccount));
				// With no SQL managers for Access the factory holds no database connection either.
				Assert.Null(factory.DatabaseConnection);
				Assert.NotNull(factory.CreateDataManager(DataManagerType.ChallengePolicy));
			}
		}
	}
}
