/*
 * Checks how the Data/GeneralSettings section becomes a DataConfig: read from the test's own
 * configuration file, parsed from inline XML through TestConfiguration.Settings, or refused with
 * DataAccessLayerException.
 */
using System;
using System.Configuration;
using Xunit;

namespace Quariza.UAMS.DataAccess.Tests
{
	public class DataConfigTests
	{
		[Fact]
		public void GeneralSettingsOfTheCallersConfigAreRead()
		{
			DataConfig config = (DataConfig)ConfigurationManager.GetSection("Data/GeneralSettings");

			Assert.Equal(DatabaseType.SQLServer, config.DatabaseType);
			Assert.Equal("Data Source=127.0.0.1,14330;User ID=uams;Password=uams", config.ConnectionString);
			Assert.True(config.ShareConnection);
			Assert.Equal("UAMS.exe.config", config.XMLFileName);
			Assert.Equal("AccountManagementService.exe.config", config.ServiceXMLFileName);
		}

		[Fact]
		public void TrackItSourceEndsAtTheLicenceRefusal()
		{
			RecordingSubscriber subscriber = new RecordingSubscriber();
			DataAccessLayerException.ClassRegisterSubscriber(subscriber);

			// The UnauthorizedAccessException expected inside is what the TrackItSDK classes throw
			// from Identify and GetValue; it must arrive wrapped, with the Unexpected code, and
			// reach the registered subscriber.
			DataAccessLayerException error = Assert.Throws<DataAccessLayerException>(() => TestConfiguration.Settings(
				"<GeneralSettings source='TrackIt' configFilePath='TrackIt.config' shareConnection='no' />"));

			Assert.Equal((long)DALErrorCode.Unexpected, error.ErrorCode);
			Assert.IsType<UnauthorizedAccessException>(error.InnerException);
			Assert.Contains(error, subscriber.Errors);
		}

		[Theory]
		[InlineData("<GeneralSettings databaseType='SqlServer' connectionString='x' shareConnection='no' />")]
		[InlineData("<GeneralSettings source='External' databaseType='SqlServer' connectionString='x' />")]
		public void GeneralSettingsWithoutARequiredAttributeFail(string generalSettings)
		{
			DataAccessLayerException error = Assert.Throws<DataAccessLayerException>(() => TestConfiguration.Settings(generalSettings));

			Assert.Equal((long)DALErrorCode.Unexpected, error.ErrorCode);
		}

		[Fact]
		public void SharingIsOffUnlessSetToYesAndTheFileNamesAreOptional()
		{
			// Source and database type are matched leniently: 'external' and 'Sql Server' still
			// give SQLServer, shareConnection 'no' gives false, and absent file names come back
			// null.
			DataConfig config = TestConfiguration.Settings(
				"<GeneralSettings source='external' databaseType='Sql Server' connectionString='x' shareConnection='no' />");

			Assert.Equal(DatabaseType.SQLServer, config.DatabaseType);
			Assert.False(config.ShareConnection);
			Assert.Null(config.XMLFileName);
			Assert.Null(config.ServiceXMLFileName);
		}
	}
}
