/*
 * Static helpers for turning database values into typed results, where null and DBNull map to a
 * default, null or empty string. The file also formats decimals, converts between factors and
 * percents, and tests strings or objects for numbers, dates and e-mail shape. Errors go through
 * one full LogError method, which builds a text report, may send it to Raygun through the shared
 * static client, and writes it to the Windows event log. The static errorCount is shared across
 * all calls and caps Raygun sends. Warnings and information go only to the event log, and every
 * logger swallows its own failures so callers never see an exception from logging.
 */
using Mindscape.Raygun4Net;
using Mindscape.Raygun4Net.AspNetCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Cyritia.Tools.Utility
{
    public class Util
    {

        /// <summary>
        /// Static client you can use to send exceptions to Raygun.io
        /// </summary>
        private static readonly RaygunClient _client = new RaygunClient("YOUR_RAYGUN_API_KEY");

        /// <summary>
        /// An exception implementing this adds its Description to the LogError report as its own
        /// section and as a Raygun tag.
        /// </summary>
        public interface IExceptionDescription
        {
            string Description { get; set; }
        }

        public static TraceSwitch TraceSwitch = new TraceSwitch("Cyritia.Main", "");

        /// <summary>
        /// Incremented by every full LogError call and never reset, so it counts errors for the
        /// whole process lifetime.
        /// </summary>
        private static int errorCount = 0;

        /// <summary>
        /// Convert.ToBoolean treats any nonzero number as true and accepts "True"/"false" strings;
        /// other strings throw FormatException.
        /// </summary>
        public static bool CheckForNullBool(object value)
        {
            if (value == null || value is DBNull)
            {
                return false;
            }
            return Convert.ToBoolean(value);
        }
        public static bool? CheckForNullableBool(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// null or DBNull yields DateTime.MinValue rather than a nullable result.
        /// </summary>
        public static DateTime CheckForNullDate(object value)
        {
            if (value == null || value is DBNull)
            {
                return new DateTime();
            }
            return Convert.ToDateTime(value);
        }
        public static DateTime? CheckForNullableDate(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            return Convert.ToDateTime(value);
        }

        /// <summary>
        /// A direct unboxing cast: the value must already be a boxed TimeSpan, otherwise
        /// InvalidCastException is thrown.
        /// </summary>
        public static TimeSpan? CheckForNullableTime(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            return (TimeSpan)value;
        }

        /// <summary>
        /// Changes objects to decimal. If value is null, returns 0. If value is dbnull, return 0
        /// </summary>
        /// <param name="value">object that you want to change to decimal</param>
        /// <returns>value as decimal or 0</returns>
        public static decimal CheckForNullDecimal(object value)
        {
            return CheckForNullDecimal(value, 0);
        }
        /// <summary>
        /// Changes objects to decimal or custom value. If value is null or dbnull, returns the temp result given as param.
        /// </summary>
        /// <param name="value">object that you want to change to decimal</param>
        /// <param name="alternateResult">value that will be returned if value id null or dbnull</param>
        /// <returns>value as decimal or custom calue</returns>
        public static decimal CheckForNullDecimal(object value, decimal alternateResult)
        {
            if (value == null || value is DBNull)
            {
                return alternateResult;
            }
            // Strings are parsed with the current culture here, whereas CheckForNullableDecimal
            // parses with the invariant culture.
            return Convert.ToDecimal(value);
        }
        public static decimal? CheckForNullableDecimal(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            // With the invariant culture, "1.5" parses as 1.5 whatever the machine's regional
            // settings are.
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Changes decimal value to string. 
        /// </summary>
        /// <param name="value">decimal value as object</param>
        /// <returns>Decimal as string. Null and DBNull return string.Empty</returns>
        public static string CheckForNullDecimalStr(object value)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            if (value is string text && text == string.Empty)
            {
                return string.Empty;
            }
            decimal r = Convert.ToDecimal(value);
            decimal floor = Math.Floor(r);
            // Whole numbers and fractions of at least 0.01 use "#0.00#", giving two or three
            // decimals: 5 gives "5.00" and 5.1234 gives "5.123". A smaller nonzero fraction such
            // as 5.005 keeps every digit through plain ToString, so it is not rounded away.
            if (r - floor == 0 || r - floor >= 0.01m)
            {
                return r.ToString("#0.00#");
            }
            return r.ToString();
        }

        public static string CheckForNullDecimalTwoDecimalsStr(object value)
        {
            if (value == null || value is DBNull)
            {
                return "";
            }
            // At least two and up to six decimals, so 1.5 gives "1.50" and 1.1234567 gives
            // "1.123457".
            return Convert.ToDecimal(value).ToString("#0.00####");
        }

        public static string CheckForNullDecimalSpaceString(object value)
        {
            if (value == null || value is DBNull)
            {
                return "";
            }
            // "N0" rounds to a whole number and inserts the current culture's group separator, so
            // 1234567.6 gives "1,234,568" under en-US.
            return Convert.ToDecimal(value).ToString("N0");
        }

        public static string CheckForNullDecimalNoDecimalsStr(object value)
        {
            if (value == null || value is DBNull)
            {
                return "";
            }
            // Rounds to a whole number with no separators, so 2.7 gives "3".
            return Convert.ToDecimal(value).ToString("#0");
        }
        public static string CheckForNullDecimalTwoDecimalsStrZeroIsEmpty(object value)
        {
            if (value == null || value is DBNull)
            {
                return "";
            }
            decimal r = Convert.ToDecimal(value);
            // Any zero value, including 0.00, is shown as an empty string instead of "0.00".
            if (r == 0)
            {
                return "";
            }
            return r.ToString("#0.00#");
        }

        /// <summary>
        /// Changes objects to integer. If value is null, returns 0. If value is dbnull, return 0
        /// </summary>
        /// <param name="value">object that you want to change to integer</param>
        /// <returns>value as integer or 0</returns>
        public static int CheckForNullInteger(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            // For floating or decimal input, Convert.ToInt32 rounds half to even (2.5 gives 2).
            // Out-of-range values throw OverflowException, and non-integer strings throw
            // FormatException.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Changes objects to integer or custom value. If value is null or dbnull, returns the temp result given as param.
        /// </summary>
        /// <param name="value">object that you want to change to integer</param>
        /// <param name="alternativeResult">value that will be returned if value id null or dbnull</param>
        /// <returns>value as integer or custom calue</returns>
        public static int CheckForNullInteger(object value, int alternativeResult)
        {
            if (value == null || value is DBNull)
            {
                return alternativeResult;
            }
            return Convert.ToInt32(value);
        }

        public static int? CheckForNullableInteger(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            return Convert.ToInt32(value);
        }

        public static bool? CheckForNullableBoolean(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Changes integer value to string. 
        /// </summary>
        /// <param name="value">integer value as object</param>
        /// <returns>Integer as string. Null and DBNull return string.Empty</returns>
        public static string CheckForNullIntegerStr(object value)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            // Uses the object's own ToString, so any type is accepted, not only integers.
            return value.ToString();
        }
        /// <summary>
        /// Changes objects to string. If value is null, returns "". If value is dbnull, return ""
        /// </summary>
        /// <param name="value">object that you want to change to string</param>
        /// <returns>value as string or ""</returns>
        public static string CheckForNullString(object value)
        {
            if (value == null || value is DBNull)
            {
                return "";
            }
            return Convert.ToString(value);
        }
        /// <summary>
        /// Changes objects to string. If value is null, returns null. If value is dbnull, return null
        /// </summary>
        /// <param name="value">object that you want to change to string</param>
        /// <returns>value as string or null</returns>
        public static string CheckForNullableString(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            return Convert.ToString(value);
        }
        /// <summary>
        /// Changes objects to byte[]. If value is null, returns null. If value is dbnull, return null
        /// </summary>
        /// <param name="value">object that you want to change to byte[]</param>
        /// <returns>value as byte[] or null</returns>
        public static byte[] CheckForNullableByteArray(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            // A cast, not a conversion: any value other than byte[] throws InvalidCastException.
            return (byte[])value;
        }

        /// <summary>
        /// Factor 0.25 gives 25; the relative form below maps 1.25 to 25, and the two Percent
        /// methods are their inverses (25 gives 0.25 and 1.25).
        /// </summary>
        public static decimal FactorToPercentAbsolute(decimal factor)
        {
            return factor * 100;
        }

        public static decimal FactorToPercentRelative(decimal factor)
        {
            return (factor - 1) * 100;
        }

        public static decimal PercentToFactorAbsolute(decimal percent)
        {
            return percent / 100;
        }

        public static decimal PercentToFactorRelative(decimal percent)
        {
            return (percent / 100) + 1;
        }

        public static bool IsNumericEnUS(string s)
        {
            CultureInfo enCulture = new CultureInfo("en-US");
            double dub;
            // NumberStyles.Number allows surrounding spaces, a leading sign, group separators and
            // a decimal point, but no exponent: "1,234.5" passes and "1e3" fails.
            bool parsed = Double.TryParse(s, NumberStyles.Number, enCulture.NumberFormat, out dub);
            if (!parsed) return false;
            if (Double.IsNaN(dub)) return false;
            return true;
        }

        /// <summary>
        /// This method checks if the string contaions an integer. 
        /// </summary>
        /// <param name="s">The string that we should check if it can be converted to a number.</param>
        /// <returns>True if string can be converted to int. Otherwise false.</returns>
        public static bool IsInt(string s)
        {
            // Uses the current culture and allows only whitespace and a sign, so "12.0" and values
            // beyond int range return false.
            return int.TryParse(s, System.Globalization.NumberStyles.Integer, NumberFormatInfo.CurrentInfo, out _);
        }

        /// <summary>
        /// This method checks if object is an integer, or if it can be converted to it. 
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static bool IsInt(object o)
        {
            try
            {
                if (o is DBNull)
                {
                    return false;
                }
                if (o == null)
                {
                    return false;
                }
                if (o.ToString() == string.Empty)
                {
                    return false;
                }
                // Succeeds for anything Convert.ToInt32 accepts. A double 2.7 (rounded) or a
                // boolean therefore counts as an int, while the string "2.7" throws and returns
                // false.
                Convert.ToInt32(o);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string CleanCalculatorEqualSign(string s)
        {
            // Removes only one leading "=", so "==1" becomes "=1". s must not be null.
            if (s.StartsWith("="))
            {
                return s.Substring(1);
            }
            return s;
        }

        public static bool IsEmailAddress(string s)
        {
            return Regex.Match(s, ".*\\@.*\\..*").Length != 0;
        }

        public static bool IsNumeric(string s)
        {
            bool parsed = Double.TryParse(s, NumberStyles.Number, NumberFormatInfo.CurrentInfo, out double dub);
            if (!parsed) return false;
            if (Double.IsNaN(dub)) return false;
            return true;
        }

        public static bool IsNumeric(object o)
        {
            if (o == null) return false;
            // Checked in order: boxed numeric types and enums with a numeric underlying type
            // return true before any string test. byte and sbyte are not in the set, so a byte 5
            // passes only via its text "5", and a byte-based enum fails because its text is its
            // name.
            if (_numericTypes.Contains(o.GetType())) return true;
            if (o is Enum && _numericTypes.Contains(Enum.GetUnderlyingType(o.GetType()))) return true;
            if (o is DBNull) return false;
            if (o is byte[]) return false;
            // Everything else is judged by its ToString text under the current culture.
            return IsNumeric(o.ToString());
        }
        private static readonly HashSet<Type> _numericTypes = new HashSet<Type>
       {
            typeof(float), typeof(double), typeof(decimal),
            typeof(ushort), typeof(uint), typeof(ulong),
            typeof(short), typeof(int), typeof(long)
       };

        public static bool IsDate(string s)
        {
            if (s == null)
            {
                return false;
            }
            return DateTime.TryParse(s, out _);
        }

        public static bool IsDate(object obj)
        {
            if (obj == null) return false;
            // Strings are checked with TryParse in the current culture. Other objects are tried
            // with Convert.ToDateTime, so a boxed DateTime passes and numbers, which cannot
            // convert, return false.
            if (typeof(string) == obj.GetType())
            {
                return IsDate(Convert.ToString(obj));
            }
            try
            {
                Convert.ToDateTime(obj);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each short overload ends in the full LogError with sendImmediately false, so by default
        /// the report goes to Raygun in the background unless noMail is set.
        /// </summary>
        public static void LogError(System.Exception e)
        {
            LogError(e, string.Empty, false, false);
        }

        public static void LogError(System.Exception e, string message)
        {
            LogError(e, message, false, false);
        }

        public static void LogError(System.Exception e, bool noMail)
        {
            LogError(e, string.Empty, noMail, false);
        }

        public static void LogError(System.Exception e, string message, bool noMail)
        {
            LogError(e, message, noMail, false);
        }

        private static void WriteToEventLog(StringBuilder sb)
        {
            try
            {
                // Event log writes happen only on Windows; elsewhere the report is dropped
                // silently.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return;
                }
                var logger = new System.Diagnostics.EventLog();
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly != null)
                {
                    logger.Source = assembly.GetName().Name;
                }
                else
                {
                    // Fallback source name for when there is no entry assembly, for example when
                    // the code is hosted from unmanaged code.
                    logger.Source = "Cyritia";
                }
                logger.WriteEntry(sb.ToString(), EventLogEntryType.Error);
            }
            catch
            {
            }
        }

        public static void LogError(System.Exception e, string message, bool noMail, bool sendImmediately)
        {
            // Uses the shared static client, so every overload without a client parameter reports
            // through it.
            LogError(_client, e, message, noMail, sendImmediately);
        }

        /// <summary>
        /// Builds a report with a header line (time, domain/user, machine), then optional MESSAGE
        /// and DESCRIPTION sections, then AppendException's text. The whole report becomes the last
        /// Raygun tag and the event log entry. Everything runs in one try, so if building or
        /// sending fails, the event log write is also skipped.
        /// </summary>
        public static void LogError(RaygunClient client, System.Exception e, string message, bool noMail, bool sendImmediately)
        {
            StringBuilder sb = new StringBuilder();

            errorCount++;

            // The count rises before the check, so the 101st error and every later one skip Raygun
            // but still reach the event log.
            if (errorCount > 100)
            {
                noMail = true;
            }

            try
            {
                sb.Append(DateTime.Now.ToString());
                sb.Append(" '");
                sb.Append(Environment.UserDomainName);
                sb.Append("/");
                sb.Append(Environment.UserName);
                sb.Append("' on '");
                sb.Append(Environment.MachineName);
                sb.AppendLine("'");

                if (!string.IsNullOrEmpty(message))
                {
                    sb.AppendLine("------------------ MESSAGE ------------------");
                    sb.AppendLine(message);
                    sb.AppendLine();
                }

                if (e is IExceptionDescription desc && !string.IsNullOrEmpty(desc.Description))
                {
                    sb.AppendLine("------------------ DESCRIPTION ------------------");
                    sb.AppendLine(desc.Description);
                    sb.AppendLine();
                }

                sb.AppendLine(AppendException(e));

                if (!noMail)
                {
                    var tags = new List<string>();

                    // sendImmediately both tags the report "UNHANDLED" and switches to a blocking
                    // Send, so the report goes out before the process may end.
                    if (sendImmediately)
                    {
                        tags.Add("UNHANDLED");
                    }
                    if (!string.IsNullOrEmpty(message))
                    {
                        tags.Add(message);
                    }
                    if (e is IExceptionDescription desc1 && !string.IsNullOrEmpty(desc1.Description))
                    {
                        tags.Add(desc1.Description);
                    }
                    tags.Add(sb.ToString());

                    var user = new RaygunIdentifierMessage(Environment.UserDomainName + "\\" + Environment.UserName);

                    RaygunMessage raygunMessage = RaygunMessageBuilder.New(new Mindscape.Raygun4Net.AspNetCore.RaygunSettings())
                    .SetMachineName(Environment.UserDomainName + "\\" + Environment.MachineName)
                    .SetUser(user)
                    .SetExceptionDetails(e)
                    .SetEnvironmentDetails()
                    .SetClientDetails()
                    .SetTags(tags.ToArray())
                    .Build();

                    if (sendImmediately)
                    {
                        client.Send(raygunMessage);
                    }
                    else
                    {
                        client.SendInBackground(raygunMessage);
                    }
                }

                WriteToEventLog(sb);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes a Warning entry with the message followed by the exception and its inner
        /// exceptions, outermost first. The source is the calling assembly's name, and any failure
        /// is swallowed. Nothing is sent to Raygun.
        /// </summary>
        public static void LogWarning(string warningMessage, Exception e)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                sb.Append(DateTime.Now.ToString());
                sb.Append(" '");
                sb.Append(Environment.UserDomainName);
                sb.Append("/");
                sb.Append(Environment.UserName);
                sb.Append("' on '");
                sb.Append(Environment.MachineName);
                sb.AppendLine("'");

                sb.AppendLine(warningMessage);

                if (e != null)
                {
                    sb.AppendLine(e.ToString());
                    if (e.StackTrace != null)
                    {
                        sb.AppendLine(e.StackTrace.ToString());
                    }
                    // The e != e.InnerException test stops the walk on an exception that is its
                    // own inner exception.
                    while (e.InnerException != null && e != e.InnerException)
                    {
                        e = e.InnerException;
                        sb.AppendLine("INNEREXCEPTION: ");
                        sb.AppendLine(e.ToString());
                        if (e.StackTrace != null)
                        {
                            sb.AppendLine(e.StackTrace.ToString());
                        }
                    }
                }

                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    var logger = new System.Diagnostics.EventLog();
                    logger.Source = System.Reflection.Assembly.GetCallingAssembly().GetName().Name;
                    logger.WriteEntry(sb.ToString(), EventLogEntryType.Warning);
                }
            }
            catch (Exception)
            {
            }

        }

        public static void LogInformation(string informationMessage)
        {
            // Defaults noMail to true.
            LogInformation(informationMessage, true);
        }
        /// <summary>
        /// Writes the same header as the other loggers plus the message as an Information entry on
        /// Windows. Failures are swallowed.
        /// </summary>
        public static void LogInformation(string informationMessage, bool noMail)
        {
            var stringBuilder = new StringBuilder();

            try
            {
                stringBuilder.Append(DateTime.Now);
                stringBuilder.Append(" '");
                stringBuilder.Append(Environment.UserDomainName);
                stringBuilder.Append("/");
                stringBuilder.Append(Environment.UserName);
                stringBuilder.Append("' on '");
                stringBuilder.Append(Environment.MachineName);
                stringBuilder.AppendLine("'");
                stringBuilder.AppendLine(informationMessage);

                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    var logger = new System.Diagnostics.EventLog();
                    logger.Source = System.Reflection.Assembly.GetCallingAssembly().GetName().Name;
                    logger.WriteEntry(stringBuilder.ToString(), EventLogEntryType.Information);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds innerexception to the given string
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static string AppendException(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            if (e == null)
            {
                return "";
            }
            // Recursing first puts the innermost exception at the top: for A wrapping B, B's text
            // and stack trace come before A's.
            if (e.InnerException != null && e != e.InnerException)
            {
                sb.AppendLine(AppendException(e.InnerException));
            }
            sb.AppendLine(e.ToString());
            if (e.StackTrace != null)
            {
                sb.AppendLine();
                sb.AppendLine("------------------ STACK TRACE ------------------");
                sb.AppendLine();
                sb.AppendLine(e.StackTrace.ToString());
            }
            return sb.ToString();
        }

        public static bool DataSetEmpty(DataSet ds)
        {
            if (ds == null) return true;
            if (ds.Tables.Count == 0) return true;
            // Only the first table is inspected; rows in later tables do not count.
            if (ds.Tables[0].Rows.Count == 0) return true;
            return false;
        }

        public static bool DataSetEmpty(DataSet ds, int index)
        {
            if (ds == null) return true;
            if (ds.Tables.Count == 0) return true;
            // An index outside the table range is treated as empty rather than throwing: with two
            // tables, index 2 returns true.
            if (!(index >= 0 & index < ds.Tables.Count) || ds.Tables[index].Rows.Count == 0) return true;
            return false;
        }

        public static bool DataSetNothing(DataSet ds)
        {
            // Unlike DataSetEmpty, tables that exist but have no rows still count as present.
            if (ds == null) return true;
            if (ds.Tables.Count == 0) return true;
            return false;
        }

        public static string GetCurrentDirectory()
        {
            return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static int IntegerOrZero(object val)
        {
            if (val == null || val is DBNull)
            {
                return 0;
            }
            // Boxed ints return directly. Other values go through IsInt(object), so "42" gives 42,
            // a double 3.7 gives 4, and "abc" or "" give 0.
            if (val is int)
            {
                return Convert.ToInt32(val);
            }
            if (IsInt(val))
            {
                return Convert.ToInt32(val);
            }
            return 0;
        }

        public static decimal? NumericOrNull(string str)
        {
            // Both the check and the conversion use the current culture, so "1,000" under en-US
            // gives 1000. A digit string too large for decimal passes IsNumeric but throws
            // OverflowException in Convert.ToDecimal.
            if (str == null || str.Length == 0 || !IsNumeric(str))
            {
                return null;
            }
            return Convert.ToDecimal(str);
        }

        public static List<DataRow> DataRowsFromDataSet(DataSet ds, int table = 0)
        {
            // Never returns null: a null set, a missing table index or a table without rows all
            // give an empty list of the table's row objects.
            List<DataRow> ret = new List<DataRow>();
            if (!DataSetEmpty(ds, table) && ds.Tables[table].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[table].Rows)
                {
                    ret.Add(dr);
                }
            }
            return ret;
        }

    }
}
