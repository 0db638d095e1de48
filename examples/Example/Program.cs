/*
 * Registers one user account from the domain and user name given on the command line, reads it
 * back by domain and name, and prints it together with the challenge policy. A DataManagerFactory
 * built on AppConfiguration, which passes App.config sections to the library, creates both data
 * managers, and the using block disposes it once both are printed.
 */
using System;
using System.Configuration;
using System.Data;
using Quariza.UAMS;
using Quariza.UAMS.DataAccess;
using Quariza.Utils;

namespace Example
{
	/// <summary>
	/// Hands the library the sections of this program's App.config.
	/// </summary>
	class AppConfiguration : IConfiguration
	{
		public object GetConfig(string sectionName)
		{
			return ConfigurationManager.GetSection(sectionName);
		}
	}

	/// <summary>
	/// Registers a user account, finds it again by domain and name, and shows the challenge policy.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: Example <domain> <user name>");
				// Exit code 2 marks a wrong argument count; 0 is returned after the account and
				// the policy are printed.
				return 2;
			}

			using (DataManagerFactory factory = new DataManagerFactory(new AppConfiguration()))
			{
				IUserAccountDataManager accounts = (IUserAccountDataManager)factory.CreateDataManager(DataManagerType.UserAccount);
				DataManagerParameters account = new DataManagerParameters();
				account.Add("Id", new DataManagerParameter(DataManagerParameterType.Integer, accounts.GetNextId()));
				account.Add("DomainName", new DataManagerParameter(DataManagerParameterType.String, args[0]));
				account.Add("UserName", new DataManagerParameter(DataManagerParameterType.String, args[1]));
				// DBNull.Value leaves the e-mail address and the disabled-until date empty.
				account.Add("EmailAddress", new DataManagerParameter(DataManagerParameterType.String, DBNull.Value));
				account.Add("IsEnabled", new DataManagerParameter(DataManagerParameterType.Boolean, true));
				account.Add("IsActive", new DataManagerParameter(DataManagerParameterType.Boolean, true));
				account.Add("DisabledUntil", new DataManagerParameter(DataManagerParameterType.Date, DBNull.Value));
				accounts.Insert(account);

				Print("User account", accounts.FindUserAccountByDomainAndName(args[0], args[1]));

				IPolicyDataManager challengePolicy = (IPolicyDataManager)factory.CreateDataManager(DataManagerType.ChallengePolicy);
				Print("Challenge policy", challengePolicy.GetPolicy());
			}
			return 0;
		}

		static void Print(string title, DataSet dataSet)
		{
			// Only the first table of the DataSet is printed, with the title repeated above each
			// row, so an empty result prints nothing.
			DataTable table = dataSet.Tables[0];
			foreach (DataRow row in table.Rows)
			{
				Console.WriteLine(title + ":");
				foreach (DataColumn column in table.Columns)
				{
					Console.WriteLine("  " + column.ColumnName + " = " + row[column]);
				}
			}
		}
	}
}
