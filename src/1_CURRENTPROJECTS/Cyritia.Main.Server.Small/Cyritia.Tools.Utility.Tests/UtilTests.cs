/*
 * Checks the Util helpers against fixed inputs: null-safe reads of database values, number
 * formatting, percent conversions, input checks, error reports posted to a local HTTP listener
 * standing in for Raygun, exception text and DataSet helpers. The constructor sets the invariant
 * culture, so "." marks decimals and "," thousands, except in the test that swaps in fi-FI.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Cyritia.Tools.Utility.Tests
{
    public class UtilTests
    {
        public UtilTests()
        {
            // xUnit makes a new instance for each test, so every test starts from the invariant
            // culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Implementing Util.IExceptionDescription lets LogError put Description among the report's
        /// tags, third in order.
        /// </summary>
        private class DescribedException : Exception, Util.IExceptionDescription
        {
            public DescribedException(string message, Exception inner) : base(message, inner)
            {
            }

            public string Description { get; set; }
        }

        [Fact]
        public void NullSafeReads_GiveDefaultsForNullAndDBNull_AndConvertValues()
        {
            // Null and DBNull.Value give the type's default, false, new DateTime(), 0 or "", or
            // null for the nullable variants.
            Assert.False(Util.CheckForNullBool(DBNull.Value));
            Assert.True(Util.CheckForNullBool(1));
            Assert.Null(Util.CheckForNullableBool(null));
            Assert.True(Util.CheckForNullableBool("true"));
            Assert.Null(Util.CheckForNullableBoolean(DBNull.Value));
            Assert.Equal(new DateTime(), Util.CheckForNullDate(DBNull.Value));
            Assert.Equal(new DateTime(2024, 5, 1), Util.CheckForNullDate(new DateTime(2024, 5, 1)));
            Assert.Null(Util.CheckForNullableDate(null));
            Assert.Null(Util.CheckForNullableTime(DBNull.Value));
            Assert.Equal(TimeSpan.FromHours(2), Util.CheckForNullableTime(TimeSpan.FromHours(2)));
            Assert.Equal(0m, Util.CheckForNullDecimal(DBNull.Value));
            // A second argument replaces that default, and other types convert: the double 2.5
            // gives 2.5m, the string "12" gives 12.
            Assert.Equal(7m, Util.CheckForNullDecimal(null, 7m));
            Assert.Equal(2.5m, Util.CheckForNullDecimal(2.5));
            Assert.Null(Util.CheckForNullableDecimal(DBNull.Value));
            Assert.Equal(0, Util.CheckForNullInteger(null));
            Assert.Equal(-1, Util.CheckForNullInteger(DBNull.Value, -1));
            Assert.Equal(12, Util.CheckForNullInteger("12"));
            Assert.Null(Util.CheckForNullableInteger(DBNull.Value));
            Assert.Equal("", Util.CheckForNullString(DBNull.Value));
            Assert.Equal("12", Util.CheckForNullString(12));
            Assert.Null(Util.CheckForNullableString(DBNull.Value));
            Assert.Null(Util.CheckForNullableByteArray(DBNull.Value));
            Assert.Equal(new byte[] { 1, 2 }, Util.CheckForNullableByteArray(new byte[] { 1, 2 }));
            // IntegerOrZero turns text that does not parse into 0; NumericOrNull gives null for
            // empty or non-numeric text.
            Assert.Equal(0, Util.IntegerOrZero("abc"));
            Assert.Equal(12, Util.IntegerOrZero("12"));
            Assert.Equal(5, Util.IntegerOrZero(5));
            Assert.Null(Util.NumericOrNull(""));
            Assert.Null(Util.NumericOrNull("x"));
            Assert.Equal(12.5m, Util.NumericOrNull("12.5"));
        }

        [Fact]
        public void NumberFormatting_ForDisplay()
        {
            Assert.Equal("", Util.CheckForNullDecimalStr(DBNull.Value));
            Assert.Equal("", Util.CheckForNullDecimalStr(""));
            // The decimals shown depend on the value: 5 gives two, 1.2345 rounds to three, yet
            // 1.0001 keeps four.
            Assert.Equal("5.00", Util.CheckForNullDecimalStr(5m));
            Assert.Equal("1.235", Util.CheckForNullDecimalStr(1.2345m));
            Assert.Equal("1.0001", Util.CheckForNullDecimalStr(1.0001m));
            Assert.Equal("1.123457", Util.CheckForNullDecimalTwoDecimalsStr(1.1234567m));
            Assert.Equal("", Util.CheckForNullDecimalTwoDecimalsStr(null));
            // Rounds to a whole number and groups thousands with the culture's separator:
            // 1234567.6 gives 1,234,568.
            Assert.Equal("1,234,568", Util.CheckForNullDecimalSpaceString(1234567.6m));
            Assert.Equal("13", Util.CheckForNullDecimalNoDecimalsStr(12.6m));
            Assert.Equal("", Util.CheckForNullDecimalTwoDecimalsStrZeroIsEmpty(0m));
            Assert.Equal("1.50", Util.CheckForNullDecimalTwoDecimalsStrZeroIsEmpty(1.5m));
            Assert.Equal("42", Util.CheckForNullIntegerStr(42));
            Assert.Equal("", Util.CheckForNullIntegerStr(DBNull.Value));
        }

        [Fact]
        public void FactorAndPercentConversions()
        {
            // Absolute scales by 100 (0.25 is 25); Relative first subtracts 1 (1.25 is 25); the
            // Percent methods go back the other way.
            Assert.Equal(25m, Util.FactorToPercentAbsolute(0.25m));
            Assert.Equal(25m, Util.FactorToPercentRelative(1.25m));
            Assert.Equal(0.25m, Util.PercentToFactorAbsolute(25m));
            Assert.Equal(1.25m, Util.PercentToFactorRelative(25m));
        }

        [Fact]
        public void InputChecks()
        {
            Assert.True(Util.IsNumeric("1,234.5"));
            Assert.False(Util.IsNumeric("abc"));
            Assert.False(Util.IsNumeric("NaN"));
            // Numbers, enum values and numeric strings count; null, DBNull.Value and byte arrays
            // do not.
            Assert.True(Util.IsNumeric((object)5));
            Assert.True(Util.IsNumeric(DayOfWeek.Monday));
            Assert.True(Util.IsNumeric((object)"3"));
            Assert.False(Util.IsNumeric((object)null));
            Assert.False(Util.IsNumeric(DBNull.Value));
            Assert.False(Util.IsNumeric(new byte[] { 1 }));
            // IsInt needs a whole number within int's range: a long 12 fits, 99999999999 is past
            // 2,147,483,647.
            Assert.True(Util.IsInt("12"));
            Assert.False(Util.IsInt("1.5"));
            Assert.True(Util.IsInt((object)12L));
            Assert.False(Util.IsInt((object)"99999999999"));
            Assert.False(Util.IsInt((object)""));
            Assert.False(Util.IsInt(DBNull.Value));
            Assert.True(Util.IsDate("2024-05-01"));
            Assert.False(Util.IsDate((string)null));
            Assert.False(Util.IsDate("x"));
            Assert.True(Util.IsDate((object)new DateTime(2024, 5, 1)));
            Assert.False(Util.IsDate((object)5));
            Assert.False(Util.IsDate((object)null));
            // Text without an @, or with no dot after it as in anna@example, is not an address.
            Assert.True(Util.IsEmailAddress("anna@example.fi"));
            Assert.False(Util.IsEmailAddress("anna.example.fi"));
            Assert.False(Util.IsEmailAddress("anna@example"));
            Assert.Equal("1+2", Util.CleanCalculatorEqualSign("=1+2"));
            Assert.Equal("1+2", Util.CleanCalculatorEqualSign("1+2"));
        }

        [Fact]
        public void IsNumeric_FollowsTheCurrentCulture_WhileIsNumericEnUSAndCheckForNullableDecimalDoNot()
        {
            // fi-FI's decimal separator is a comma, so the plain check takes "1,5" and refuses
            // "1.5", while the other two still read "." as the decimal point.
            CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
            Assert.False(Util.IsNumeric("1.5"));
            Assert.True(Util.IsNumeric("1,5"));
            Assert.Equal(2.5m, Util.CheckForNullableDecimal("2.5"));
            Assert.True(Util.IsNumericEnUS("1,234.5"));
            Assert.False(Util.IsNumericEnUS("abc"));
        }

        [Fact]
        public async Task LogError_SendsTheReportToRaygun_AndNothingWithNoMail()
        {
            // Port 0 makes the system pick a free port; stopping at once leaves that port for
            // HttpListener.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string endpoint = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/entries/";
            port.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(endpoint);
            listener.Start();
            // Takes one request only, keeps its X-ApiKey header and body, and answers 202.
            var received = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                string body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                string key = context.Request.Headers["X-ApiKey"];
                context.Response.StatusCode = 202;
                context.Response.Close();
                return (key, body);
            });
            // The stub RaygunClient reads this variable on each send, so reports go to the
            // listener above.
            Environment.SetEnvironmentVariable("RAYGUN_API_ENDPOINT", endpoint);

            // With the third argument true nothing is sent, so the one request the listener takes
            // is the next report.
            Util.LogError(new Exception("not to be sent"), "quiet", true, true);
            try
            {
                // Throwing gives the exception a stack trace naming this test method, checked
                // below.
                throw new DescribedException("disk full", new IOException("write failed")) { Description = "saving order 12" };
            }
            catch (Exception e)
            {
                Util.LogError(e, "order not saved", false, true);
            }

            // A report missing for ten seconds fails the test with a timeout instead of hanging.
            var (key, body) = await received.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("YOUR_RAYGUN_API_KEY", key);
            using var report = JsonDocument.Parse(body);
            // Tag order: UNHANDLED, the text given to LogError, the Description, then text
            // containing the exception message.
            var tags = report.RootElement.GetProperty("Tags");
            Assert.Equal("UNHANDLED", tags[0].GetString());
            Assert.Equal("order not saved", tags[1].GetString());
            Assert.Equal("saving order 12", tags[2].GetString());
            Assert.Contains("disk full", tags[3].GetString());
            var error = report.RootElement.GetProperty("Error");
            Assert.Equal("disk full", error.GetProperty("Message").GetString());
            Assert.Contains(nameof(LogError_SendsTheReportToRaygun_AndNothingWithNoMail), error.GetProperty("StackTrace").GetString());
            Assert.Equal("write failed", error.GetProperty("InnerError").GetProperty("Message").GetString());
        }

        [Fact]
        public void LogWarningAndLogInformation_ReturnOffWindows()
        {
            // Record.Exception gives null when nothing is thrown, so both calls must finish
            // quietly.
            Assert.Null(Record.Exception(() => Util.LogWarning("disk low", new Exception("e", new Exception("inner")))));
            Assert.Null(Record.Exception(() => Util.LogInformation("started")));
        }

        [Fact]
        public void AppendException_PutsInnerExceptionsFirst_WithStackTracesWhereThrown()
        {
            Exception e;
            try
            {
                throw new InvalidOperationException("outer", new ArgumentException("inner"));
            }
            catch (Exception caught)
            {
                e = caught;
            }

            string text = Util.AppendException(e);

            // The inner message comes first, then the outer, then the stack trace heading.
            Assert.True(text.IndexOf("inner") < text.IndexOf("outer"));
            Assert.True(text.IndexOf("outer") < text.IndexOf("------------------ STACK TRACE ------------------"));
            // Two parts mean one heading: only the thrown outer exception has a stack trace, the
            // constructed inner one has none.
            Assert.Equal(2, text.Split("STACK TRACE").Length);
            Assert.Equal("", Util.AppendException(null));
        }

        /// <summary>
        /// Adds one table per argument, with an int id column and that many rows numbered from 0;
        /// DataSetOf(0, 2) has an empty first table.
        /// </summary>
        private static DataSet DataSetOf(params int[] rowsPerTable)
        {
            var ds = new DataSet();
            foreach (int rows in rowsPerTable)
            {
                var table = ds.Tables.Add();
                table.Columns.Add("id", typeof(int));
                for (int i = 0; i < rows; i++)
                {
                    table.Rows.Add(i);
                }
            }
            return ds;
        }

        [Fact]
        public void DataSetHelpers()
        {
            // With no index table 0 decides, so (0, 2) is empty; with index 1 it is not, and an
            // index past the last table counts as empty.
            Assert.True(Util.DataSetEmpty(null));
            Assert.True(Util.DataSetEmpty(new DataSet()));
            Assert.True(Util.DataSetEmpty(DataSetOf(0, 2)));
            Assert.False(Util.DataSetEmpty(DataSetOf(1)));
            Assert.False(Util.DataSetEmpty(DataSetOf(0, 2), 1));
            Assert.True(Util.DataSetEmpty(DataSetOf(2, 0), 1));
            Assert.True(Util.DataSetEmpty(DataSetOf(1), 5));
            // Only null or a set without tables is nothing; one empty table is not.
            Assert.True(Util.DataSetNothing(null));
            Assert.True(Util.DataSetNothing(new DataSet()));
            Assert.False(Util.DataSetNothing(DataSetOf(0)));
            Assert.Equal(new[] { 0, 1, 2 }, Util.DataRowsFromDataSet(DataSetOf(3)).ConvertAll(r => (int)r["id"]));
        }

        [Fact]
        public void DataRowsFromDataSet_ReadsTheTableAsked_EvenWhenTheFirstIsEmpty()
        {
            // Index 1 reads the second table past an empty first; a missing table or null set
            // gives an empty list.
            Assert.Equal(2, Util.DataRowsFromDataSet(DataSetOf(0, 2), 1).Count);
            Assert.Empty(Util.DataRowsFromDataSet(new DataSet(), 1));
            Assert.Empty(Util.DataRowsFromDataSet(DataSetOf(1), 5));
            Assert.Empty(Util.DataRowsFromDataSet(null));
        }

        [Fact]
        public void GetCurrentDirectory_IsTheLibraryFolder()
        {
            // Expected: the folder the Util assembly was loaded from.
            string folder = Path.GetDirectoryName(typeof(Util).Assembly.Location);
            Assert.Equal(folder, Util.GetCurrentDirectory());
        }
    }
}
