/*
 * Runs ManageAWL's Main through reflection against an XML database written to one fixed path, then
 * returns its exit code and console output. Each test builds the file first, or leaves it absent,
 * and then checks both results.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace ManageAWL.Tests
{
	/// <summary>
	/// Runs ManageAWL's Main on a database written beside ManageAWL.dll; one class, as the tests share that file.
	/// </summary>
	public class ProgramTests
	{
	/// <summary>
	/// Every test reads this one path, so each Run call rewrites it.
	/// </summary>
	private static readonly string sAWLPath = Path.Combine( AppContext.BaseDirectory, "configv8", "lists", "wdbsenderawl.dat" );

	private static string Block( string sTimes, string sAddresses )
	{
		// One top-level record: sTimes supplies the time props, and the addresses sit as item
		// strings in prop 0x11012E, inside a nested rec under prop 0x1101F5.
		return "<rec id=\"0x100006\">" + sTimes + "<prop id=\"0x1101F5\"><rec><prop id=\"0x11012E\">" + sAddresses + "</prop></rec></prop></rec>";
	}

	private static readonly string sTwoBlocks = "<wdb>"
		+ Block( "<prop id=\"0x6006E\">133800000000000000</prop><prop id=\"0x6006F\">133900000000000000</prop>", "<item>alice@example.com</item><item>bob@example.org</item>" )
		+ Block( "<prop id=\"0x6006E\">133700000000000000</prop>", "<item>carol@example.net</item>" )
		+ "</wdb>";

	private static (int, string) Run( string sDatabase, params string[] args )
	{
		Directory.CreateDirectory( Path.GetDirectoryName( sAWLPath ) );
		// Deleting first means a null database leaves no file, rather than one left over from an
		// earlier Run.
		File.Delete( sAWLPath );

		if( sDatabase != null )
		{
			File.WriteAllText( sAWLPath, sDatabase );
		}

		StringWriter pOut = new StringWriter();
		Console.SetOut( pOut );
		// Main is static and non-public, so it is found with BindingFlags.NonPublic instead of
		// being called directly.
		MethodInfo pMain = Assembly.Load( "ManageAWL" ).GetType( "ManageAWL.Program" ).GetMethod( "Main", BindingFlags.Static | BindingFlags.NonPublic );
		int iReturn = (int)pMain.Invoke( null, new object[] { args } );

		// Newlines are normalized so expected strings can use "\n" on any platform.
		return ( iReturn, pOut.ToString().Replace( Environment.NewLine, "\n" ) );
	}

	private static string Time( long lTime )
	{
		// FromFileTime gives local time and ToString uses the current culture, so the expected
		// text follows the machine's settings.
		return DateTime.FromFileTime( lTime ).ToString();
	}

	[Fact]
	public void HelpAndUsageErrors()
	{
		var (iHelp, sHelp) = Run( null );
		Assert.Equal( 0, iHelp );
		Assert.Contains( "- Show this help screen", sHelp );
		Assert.Equal( 0, Run( null, "/?" ).Item1 );

		var (iMany, sMany) = Run( null, "/simple", "/detail" );
		Assert.Equal( 1, iMany );
		Assert.Contains( "FAILED: Too many parameters.", sMany );

		var (iUnknown, sUnknown) = Run( null, "/list" );
		Assert.Equal( 1, iUnknown );
		Assert.Contains( "FAILED: Invalid parameter.", sUnknown );
	}

	[Fact]
	public void SimpleListsEveryAddress()
	{
		Assert.Equal( ( 0, "alice@example.com\nbob@example.org\ncarol@example.net\n" ), Run( sTwoBlocks, "/simple" ) );

		// A "-" prefix is accepted like "/"; with no file Main returns 1.
		var (iMissing, sMissing) = Run( null, "-simple" );
		Assert.Equal( 1, iMissing );
		Assert.StartsWith( "Database File NOT Found.", sMissing );
	}

	[Fact]
	public void DetailShowsEachBlock()
	{
		var (iReturn, sOut) = Run( sTwoBlocks, "/detail" );
		Assert.Equal( 0, iReturn );
		Assert.Contains( "IMF Tune Application Path:\n" + AppContext.BaseDirectory, sOut );
		Assert.Contains( "- Addresses Added on: " + Time( 133800000000000000 ) + "\n- Addresses Last Changed on: " + Time( 133900000000000000 ) + "\n- Address block size: 2\n\nalice@example.com\nbob@example.org\n", sOut );
		// The second block lacks prop 0x6006F, so its last-changed time is expected to equal its
		// added time.
		Assert.Contains( "- Addresses Added on: " + Time( 133700000000000000 ) + "\n- Addresses Last Changed on: " + Time( 133700000000000000 ) + "\n- Address block size: 1\n\ncarol@example.net\n", sOut );

		// A file that is not XML makes Main print FAILED and return 1.
		var (iBad, sBad) = Run( "not xml", "-detail" );
		Assert.Equal( 1, iBad );
		Assert.Contains( "FAILED:\n", sBad );
	}
	}
}
