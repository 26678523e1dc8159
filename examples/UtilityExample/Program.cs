/*
 * Prints sample results of the Util helpers for decimals, integers, percents, numbers and e-mail
 * addresses, reports a caught exception through Util.LogError, and lets the user pick a source
 * folder on the console.
 */
using System;
using Cyritia.Tools.Utility;

object price = 1234.5m;
object missing = DBNull.Value;
Console.WriteLine("Price: " + Util.CheckForNullDecimalStr(price) + ", missing: '" + Util.CheckForNullDecimalStr(missing) + "'");
Console.WriteLine("Quantity: " + Util.IntegerOrZero("12") + ", of 'abc': " + Util.IntegerOrZero("abc"));
// A relative factor counts from 1, so 1.24 prints as 24.
Console.WriteLine("VAT factor 1.24 as percent: " + Util.FactorToPercentRelative(1.24m));
Console.WriteLine("'12.5' is numeric (en-US): " + Util.IsNumericEnUS("12.5"));
Console.WriteLine("'anna@example.fi' is an e-mail address: " + Util.IsEmailAddress("anna@example.fi"));

try
{
    throw new InvalidOperationException("Example failure");
}
catch (Exception e)
{
    Util.LogError(e, "UtilityExample reports a caught exception", false, true);
    Console.WriteLine("Reported: " + e.Message);
}

string folder = new SourceFolderUtil().SelectSourceFolderConsole();
Console.WriteLine("Source folder: " + (folder ?? "none found"));
