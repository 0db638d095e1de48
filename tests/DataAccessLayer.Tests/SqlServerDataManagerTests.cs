/*
 * Runs the SQL Server data managers against the database that SqlServerFixture provides and checks
 * their results: user accounts, history entries, questions, encrypted answers, id generation and
 * the failure of a duplicate id. Each test builds its own DataManagerFactory from the fixture and
 * draws ids from GetNextId. The assertions compare counts with their value at the start or use
 * account ids of their own. The tests that run their own SqlCommand on factory.DatabaseConnection
 * pass true to Factory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using static Quariza.UAMS.DataAccess.Tests.TestFiles;

namespace Quariza.UAMS.DataAccess.Tests
{
	/// <summary>
	/// The xUnit collection runs these tests one after another and shares one SqlServerFixture
	/// among them, handed in through the constructor.
	/// </summary>
	[Collection("SqlServer")]
	public class SqlServerDataManagerTests
	{
		private readonly SqlServerFixture m_Server;

		public SqlServerDataManagerTests(SqlServerFixture server)
		{
			m_Server = server;
		}

		/// <summary>
		/// Collects the Id column of the first table, which must hold ints, for membership checks
		/// on list results.
		/// </summary>
		private static List<int> Ids(DataSet dataSet)
		{
			return dataSet.Tables[0].Rows.Cast<DataRow>().Select(row => (int)row["Id"]).ToList();
		}

		private static DataManagerParameters HistoryEntry(int id, int userAccountId, DateTime actionDate, string text)
		{
			// Every entry has ActionId 1 and ActionResultId 0, the values the history queries
			// below filter on.
			return Parameters("Id", id, "UserAccountId", userAccountId, "ActionId", 1, "ActionResultId", 0, "ActionDate", actionDate, "Text", text);
		}

		private static DataManagerParameters Question(int id, string text, int displayOrder, bool active)
		{
			return Parameters("Id", id, "Text", text, "DisplayOrder", displayOrder, "Active", active);
		}

		private static DataManagerParametersCollection Answers(params DataManagerParameters[] answers)
		{
			// Insert and Update of answers take a whole collection, one DataManagerParameters per
			// answer.
			DataManagerParametersCollection collection = new DataManagerParametersCollection();
			foreach (DataManagerParameters answer in answers)
			{
				collection.Add(answer);
			}
			return collection;
		}

		private static DataManagerParameters Answer(int id, int userAccountId, int questionId, string text, int displayOrder)
		{
			return Parameters("Id", id, "UserAccountId", userAccountId, "ChallengeQuestionId", questionId, "Text", text, "DisplayOrder", displayOrder);
		}

		[Fact]
		public void UserAccountsAreStoredFoundAndUpdated()
		{
			using (DataManagerFactory factory = m_Server.Factory(true))
			{
				IUserAccountDataManager accounts = (IUserAccountDataManager)factory.CreateDataManager(DataManagerType.UserAccount);
				int registered = accounts.GetNumberOfRegisteredUserAccounts();
				int active = accounts.GetNumberOfActiveRegisteredUserAccounts();
				int id = accounts.GetNextId();

				accounts.Insert(Parameters("Id", id, "DomainName", "corp", "UserName", "jdoe", "EmailAddress", "jdoe@example.com",
					"IsEnabled", true, "IsActive", true, "DisabledUntil", DBNull.Value));

				// Stored as "corp" and "jdoe" and sought as "Corp" and "JDoe", the account is
				// still found, and both names come back in upper case.
				DataRow found = accounts.FindUserAccountByDomainAndName("Corp", "JDoe").Tables[0].Rows[0];
				Assert.Equal(id, found["Id"]);
				Assert.Equal("CORP", found["DomainName"]);
				Assert.Equal("JDOE", found["UserName"]);
				Assert.Equal("jdoe@example.com", found["EmailAddress"]);
				Assert.Equal(true, found["IsActive"]);
				Assert.Equal(DBNull.Value, found["DisabledUntil"]);
				// The new account is active, so both counts grow by one.
				Assert.Equal(registered + 1, accounts.GetNumberOfRegisteredUserAccounts());
				Assert.Equal(active + 1, accounts.GetNumberOfActiveRegisteredUserAccounts());

				// The time of day, down to its 7 milliseconds, must survive storing and reading
				// back for the equality below to hold.
				DateTime until = new DateTime(2027, 1, 2, 3, 4, 5, 7);
				accounts.UpdateEnabled(Parameters("Id", id, "IsEnabled", false, "DisabledUntil", until));
				DataRow enabled = accounts.GetEnabled(id).Tables[0].Rows[0];
				Assert.Equal(false, enabled["IsEnabled"]);
				Assert.Equal(until, enabled["DisabledUntil"]);

				// Update rewrites IsEnabled back to true and sets IsActive false. The account
				// therefore moves from the active list to the inactive one, and the active count
				// falls back to its starting value.
				accounts.Update(Parameters("Id", id, "DomainName", "corp", "UserName", "jdoe", "EmailAddress", "john@example.com",
					"IsEnabled", true, "IsActive", false, "DisabledUntil", DBNull.Value));
				DataRow updated = accounts.Find(id).Tables[0].Rows[0];
				Assert.Equal("john@example.com", updated["EmailAddress"]);
				Assert.Equal(true, updated["IsEnabled"]);
				Assert.Contains(id, Ids(accounts.GetAll()));
				Assert.Contains(id, Ids(accounts.GetAllInactive()));
				Assert.DoesNotContain(id, Ids(accounts.GetAllActive()));
				Assert.Equal(active, accounts.GetNumberOfActiveRegisteredUserAccounts());
			}
		}

		[Fact]
		public void HistoryEntriesAreCountedFromABoundaryAndTheLatestIsFound()
		{
			using (DataManagerFactory factory = m_Server.Factory(false))
			{
				IUserAccountHistoryDataManager history = (IUserAccountHistoryDataManager)factory.CreateDataManager(DataManagerType.UserAccountHistory);
				DateTime earlier = new DateTime(2026, 12, 1, 8, 0, 0);
				DateTime later = earlier.AddHours(2);

				// The later entry is inserted first, so the earlier entry gets the higher id.
				// GetLatestHistoryEntry still returns "second", so latest means latest ActionDate,
				// not highest Id.
				history.Insert(HistoryEntry(history.GetNextId(), 5005, later, "second"));
				history.Insert(HistoryEntry(history.GetNextId(), 5005, earlier, "first"));

				// The boundary is exclusive: one second before the earlier entry counts both, the
				// earlier time itself counts only the later entry, and ActionId 2 matches none.
				Assert.Equal(2, history.GetHistoryEntryCount(5005, 1, 0, earlier.AddSeconds(-1)));
				Assert.Equal(1, history.GetHistoryEntryCount(5005, 1, 0, earlier));
				Assert.Equal(0, history.GetHistoryEntryCount(5005, 2, 0, earlier.AddSeconds(-1)));
				DataRow latest = history.GetLatestHistoryEntry(5005, 1, 0).Tables[0].Rows.Cast<DataRow>().Single();
				Assert.Equal("second", latest["Text"]);
				Assert.Equal(later, latest["ActionDate"]);

				// DeleteAll removes this account's entries for action 1 and result 0, bringing the
				// count to zero.
				history.DeleteAll(5005, 1, 0);

				Assert.Equal(0, history.GetHistoryEntryCount(5005, 1, 0, earlier.AddSeconds(-1)));
			}
		}

		[Fact]
		public void QuestionsAreStoredUpdatedAndListedByActivityFromAnEmptyTable()
		{
			using (DataManagerFactory factory = m_Server.Factory(true))
			{
				IQuestionDataManager questions = (IQuestionDataManager)factory.CreateDataManager(DataManagerType.Question);
				// Emptying the table directly through the factory's SqlConnection lets
				// GetLastQuestionIndex be checked on an empty table, where it gives 0.
				new SqlCommand("DELETE FROM PR_ChallengeQuestion", (SqlConnection)factory.DatabaseConnection).ExecuteNonQuery();
				Assert.Equal(0, questions.GetLastQuestionIndex());
				int first = questions.GetNextId();
				int second = questions.GetNextId();

				// The second question is inactive and has the larger display order, yet
				// GetLastQuestionIndex returns that order, so inactive questions count too.
				questions.Insert(Question(first, "Favourite colour?", 1000 + first, true));
				questions.Insert(Question(second, "First pet?", 1000 + second, false));

				Assert.Equal(1000 + second, questions.GetLastQuestionIndex());
				Assert.Contains(second, Ids(questions.GetAllQuestions()));
				Assert.Contains(first, Ids(questions.GetAllActiveQuestions()));
				Assert.DoesNotContain(second, Ids(questions.GetAllActiveQuestions()));

				// Changing the text and setting Active to true puts the second question into the
				// active list.
				questions.Update(Question(second, "Name of your first pet?", 1000 + second, true));

				DataRow found = questions.Find(second).Tables[0].Rows[0];
				Assert.Equal("Name of your first pet?", found["Text"]);
				Assert.Contains(second, Ids(questions.GetAllActiveQuestions()));
			}
		}

		[Fact]
		public void AnswersAreStoredEncryptedAndReadWithTheirQuestions()
		{
			using (DataManagerFactory factory = m_Server.Factory(false))
			{
				IQuestionDataManager questions = (IQuestionDataManager)factory.CreateDataManager(DataManagerType.Question);
				IQuestionAnswerDataManager answers = (IQuestionAnswerDataManager)factory.CreateDataManager(DataManagerType.QuestionAnswer);
				int question = questions.GetNextId();
				questions.Insert(Question(question, "Mother's maiden name?", 1, true));
				int first = answers.GetNextId();
				int second = answers.GetNextId();

				// One Insert call stores both answers for account 7007.
				answers.Insert(Answers(Answer(first, 7007, question, "Smith", 1), Answer(second, 7007, question, "Jones", 2)));

				Assert.Equal(2, answers.GetAllQuestionAnswersForUserAccount(7007).Tables[0].Rows.Count);
				// Q.Id, Q.Text, Q.DisplayOrder, Q.Active, A.Id, A.UserAccountId, A.Text, A.DisplayOrder
				DataRow found = answers.Find(first).Tables[0].Rows[0];
				Assert.Equal("Mother's maiden name?", found[1]);
				Assert.Equal(7007, found[5]);
				// The stored Text is ciphertext, and a new AnswerSecurity decrypts it, so reading
				// answers back needs no particular instance.
				Assert.NotEqual("Smith", found[6]);
				Assert.Equal("Smith", new AnswerSecurity().Decrypt((string)found[6]));

				answers.Update(Answers(Answer(first, 7007, question, "Brown", 1)));

				Assert.Equal("Brown", new AnswerSecurity().Decrypt((string)answers.Find(first).Tables[0].Rows[0][6]));

				answers.DeleteAnswersForUserAccount(7007);

				Assert.Equal(0, answers.GetAllQuestionAnswersForUserAccount(7007).Tables[0].Rows.Count);
			}
		}

		[Fact]
		public void NextIdsFollowEachOtherAndRotateBackToTheSeed()
		{
			using (DataManagerFactory factory = m_Server.Factory(true))
			{
				IDataManager answers = factory.CreateDataManager(DataManagerType.QuestionAnswer);
				int first = answers.GetNextId();
				Assert.Equal(first + 1, answers.GetNextId());

				// With NextIdValue 600 above MaxIdValue 599 the generator wraps: the next call
				// returns SeedValue 500 and the one after returns 501.
				SqlCommand limit = new SqlCommand("UPDATE TI_IdGenerator SET SeedValue = @SeedValue, NextIdValue = @NextIdValue, " +
					"MaxIdValue = @MaxIdValue WHERE TableName = @TableName", (SqlConnection)factory.DatabaseConnection);
				limit.Parameters.AddWithValue("@SeedValue", 500);
				limit.Parameters.AddWithValue("@NextIdValue", 600);
				limit.Parameters.AddWithValue("@MaxIdValue", 599);
				// The generator row is keyed by the manager's TableName.
				limit.Parameters.AddWithValue("@TableName", answers.TableName);
				limit.ExecuteNonQuery();

				Assert.Equal(500, answers.GetNextId());
				Assert.Equal(501, answers.GetNextId());
			}
		}

		[Fact]
		public void AnInsertWithAnIdAlreadyUsedFailsAndReachesTheSubscribers()
		{
			RecordingSubscriber subscriber = new RecordingSubscriber();
			DataAccessLayerException.ClassRegisterSubscriber(subscriber);
			using (DataManagerFactory factory = m_Server.Factory(false))
			{
				IDataManager history = factory.CreateDataManager(DataManagerType.UserAccountHistory);
				int id = history.GetNextId();
				history.Insert(HistoryEntry(id, 5006, new DateTime(2026, 12, 1), "once"));

				DataAccessLayerException error = Assert.Throws<DataAccessLayerException>(
					() => history.Insert(HistoryEntry(id, 5006, new DateTime(2026, 12, 2), "twice")));

				// The SqlException sits two levels down, because DataAccessLayerException wraps an
				// exception that in turn wraps the database's error.
				Assert.IsType<SqlException>(error.InnerException.InnerException);
				Assert.Contains(error, subscriber.Errors);
			}
		}
	}
}
