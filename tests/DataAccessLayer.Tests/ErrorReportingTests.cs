/*
 * Makes GetPolicy of the challenge policy manager fail on a configuration file that does not
 * exist. It then checks that the failure is wrapped in DataAccessLayerException, handed to a
 * registered subscriber, and traced by MethodTracer on entry, failure and exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Quariza.UAMS.DataAccess.Tests
{
	public class ErrorReportingTests
	{
		[Fact]
		public void AFailureReachesTheSubscribersAndTheTraceListeners()
		{
			RecordingSubscriber subscriber = new RecordingSubscriber();
			DataAccessLayerException.ClassRegisterSubscriber(subscriber);
			StringWriter traced = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(traced);
			Trace.Listeners.Add(listener);
			// A fresh GUID in the temp folder names a file that does not exist, so loading it
			// gives FileNotFoundException.
			string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
			try
			{
				using (DataManagerFactory factory = new DataManagerFactory(new TestConfiguration(
					"<GeneralSettings source='External' databaseType='SqlServer' connectionString='x' shareConnection='no' xmlFileName='" + missing + "' />")))
				{
					IPolicyDataManager manager = (IPolicyDataManager)factory.CreateDataManager(DataManagerType.ChallengePolicy);

					DataAccessLayerException error = Assert.Throws<DataAccessLayerException>(() => manager.GetPolicy());

					Assert.IsType<FileNotFoundException>(error.InnerException);
					Assert.Contains(error, subscriber.Errors);
				}
			}
			finally
			{
				// Trace.Listeners is process-wide, so the listener is removed even when an
				// assertion fails, and its text is read only afterwards.
				Trace.Listeners.Remove(listener);
			}
			string lines = traced.ToString();
			Assert.Contains("Entering ChallengePolicyDataManager.GetPolicy", lines);
			Assert.Contains("ChallengePolicyDataManager.GetPolicy failed: Quariza.UAMS.DataAccess.DataAccessLayerException", lines);
			Assert.Contains("Leaving ChallengePolicyDataManager.GetPolicy", lines);
		}
	}
}
