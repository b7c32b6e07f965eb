/*
 * A console tool that reads a sender whitelist database file under the executable's own folder and
 * prints the addresses stored in it. Main picks a mode from the single command-line argument. No
 * argument or a help switch prints the banner and usage, /simple prints a bare address list, and
 * /detail adds the banner, the install path and per-record timestamps. DumpAddresses opens the
 * file through the wdbnet20 wrapper and walks the root records with ReadFirst and then ReadNext
 * until the store reports WDBERR_NOTFOUND. It returns 0 on success or 1 on failure, and Main
 * passes that back as the exit code.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ManageAWL
{
	/// <summary>
	/// ManageAWL: Application to manage IMF Tune AWL Sender Addresses.
	/// </summary>
	internal class Program
	{
	/// <summary>
	/// This is compared against COMException.ErrorCode. The unchecked cast stores the value above
	/// int.MaxValue as the negative int that ErrorCode reports.
	/// </summary>
	private const int WDBERR_NOTFOUND = unchecked( (int)0x80070490 );

	private const wdbnet20.WDBInitFlags AWL_INITFLAGS = (wdbnet20.WDBInitFlags)5;

	private const wdbnet20.WDBID WDBID_ROOT = (wdbnet20.WDBID)0x100006;
	private const wdbnet20.WDBID WDBID_AWLCOLLECTION = (wdbnet20.WDBID)0x1101F5;
	private const wdbnet20.WDBID WDBID_AWLADDRESSES = (wdbnet20.WDBID)0x11012E;
	private const wdbnet20.WDBID WDBID_WHITELISTTIME = (wdbnet20.WDBID)0x6006E;
	private const wdbnet20.WDBID WDBID_UPDATEWHITELISTTIME = (wdbnet20.WDBID)0x6006F;

	/// <summary>
	/// Returns the executing assembly's location, or null if reading it throws, so callers must
	/// handle null and empty results.
	/// </summary>
	public static string ModuleFileName()
	{
		string sExecutableName = null;

		try
		{
			sExecutableName = Assembly.GetExecutingAssembly().Location;
		}
		catch( Exception _e )
		{
			sExecutableName = null;
		}

		return sExecutableName;
	}

	public static string ModulePath()
	{
		string sExecutableName = ModuleFileName();

		if( sExecutableName == null || sExecutableName.Length == 0 )
		{
			return null;
		}

		// Appends a separator so the result reads as a folder, e.g. C:\Tools\ManageAWL.exe gives
		// C:\Tools\.
		sExecutableName = Path.GetDirectoryName( sExecutableName ) + Path.DirectorySeparatorChar;

		return sExecutableName;
	}

	public static int DumpAddresses( bool bExtra )
	{
		int iReturn = 1;
		string sPath = ModulePath();
		string sAWLPath = Path.Combine( sPath, "configv8", "lists", "wdbsenderawl.dat" );

		if( bExtra )
		{
			Console.WriteLine( "IMF Tune Application Path:" );
			Console.WriteLine( sPath );
			Console.WriteLine();
		}
	
		try
		{
			wdbnet20.IWDB pWDB = null;
			wdbnet20.WDBRec pWDBRec = null;
			wdbnet20.IWDBCollection pAddr = null;
			wdbnet20.IWDBCollection pAWL = null;

			// A missing file prints setup hints and returns 1 without opening anything.
			if( !File.Exists( sAWLPath ) )
			{
				Console.WriteLine( "Database File NOT Found." );
				Console.WriteLine( "Make sure:" );
				Console.WriteLine( " - IMF Tune v8 is installed" );
				Console.WriteLine( " - Sender auto-whitelisting (AWL) is enabled" );
				Console.WriteLine( " - AWL has been running for at least 24 hours" );
				Console.WriteLine();
				return 1;
			}

			pWDB = new wdbnet20.WDBFileClass();
			pWDBRec = new wdbnet20.WDBRecClass();

			pWDB.Initialize( sAWLPath, AWL_INITFLAGS );

			try
			{
				// ReadFirst loads the first root record into pWDBRec. The same record object is
				// reused for every pass, and ReadNext overwrites it in place.
				pWDB.ReadFirst( pWDBRec, WDBID_ROOT, 0 );

				// The loop has no exit test of its own and ends only when ReadFirst or ReadNext
				// throws a COMException. WDBERR_NOTFOUND marks the end of the data and is
				// swallowed, so an empty store finishes cleanly at ReadFirst. Any other code is
				// rethrown to the outer handlers.
				while( true )
				{
					pAWL = (wdbnet20.IWDBCollection)pWDBRec.get_PropDat( WDBID_AWLCOLLECTION );

					// Only records whose collection holds exactly one entry are printed. Records
					// with zero or several entries are skipped without any message.
					if( pAWL.Count == 1 )
					{
						wdbnet20.IWDBRec pAWLIPDat = (wdbnet20.IWDBRec)pAWL[0];

						pAddr = (wdbnet20.IWDBCollection)pAWLIPDat.get_PropDat( WDBID_AWLADDRESSES );

						ulong uiWhitelistTime = 0;
						ulong uiUpdateWhitelistTime = 0;
						
						if( bExtra )
						{
							wdevtypes.wdbdefs.ReadRecQWORD( pWDBRec, WDBID_WHITELISTTIME, ref uiWhitelistTime );

							Console.WriteLine();
							Console.WriteLine( "---------------------------------------------------------------" );
							// FromFileTime reads the value as 100-nanosecond ticks since 1601 UTC
							// and shows local time, so a value left at 0 prints a date in 1601.
							Console.WriteLine( "- Addresses Added on: " + DateTime.FromFileTime( (long)uiWhitelistTime ).ToString() );

							// The update time is seeded with the add time, so if ReadRecQWORD
							// leaves the ref argument unchanged, both lines show the same date.
							uiUpdateWhitelistTime = uiWhitelistTime;
							wdevtypes.wdbdefs.ReadRecQWORD( pWDBRec, WDBID_UPDATEWHITELISTTIME, ref uiUpdateWhitelistTime );

							Console.WriteLine( "- Addresses Last Changed on: " + DateTime.FromFileTime( (long)uiUpdateWhitelistTime ).ToString() );
							Console.WriteLine( "- Address block size: " + pAddr.Count.ToString() );
							Console.WriteLine();
						}

						foreach( string s in pAddr )
						{
							Console.WriteLine( s );
						}
					}
					
					pWDB.ReadNext( pWDBRec, WDBID_ROOT );
				}
			}
			catch( COMException _ce )
			{
				if( _ce.ErrorCode != WDBERR_NOTFOUND )
				{
					throw;
				}
			}
			
			// Close and the 0 result are reached only when the walk ended on WDBERR_NOTFOUND. Any
			// other exception goes to the handlers below, which print a message and leave iReturn
			// at 1.
			pWDB.Close();
			iReturn = 0;
		}
		catch( DirectoryNotFoundException _dnf )
		{
			Console.WriteLine( "Path NOT Found: " + sAWLPath );
			Console.WriteLine( _dnf.Message );
		}
		catch( COMException _ce )
		{
			Console.WriteLine( "FAILED:" );
			Console.WriteLine( _ce.Message + " (" + _ce.ErrorCode.ToString() + ")" );
		}
		catch( Exception _e )
		{
			Console.WriteLine( "FAILED:" );
			Console.WriteLine( _e.Message );
		}

		return iReturn;
	}
	
	static void DumpHeader()
	{
		Console.WriteLine();
		Console.WriteLine( "* * * * * * * * * * * * * * * * * * * *" );
		Console.WriteLine( "  ZaldeRia IMF Tune v8             " );
		Console.WriteLine( "  Sender Auto-Whitelist Management     " );
		Console.WriteLine( "* * * * * * * * * * * * * * * * * * * *" );
		Console.WriteLine();
		Console.WriteLine( " WARNING: Potentially an address may take up to 24 hours until it is" );
		Console.WriteLine( "          visible from here." );
		Console.WriteLine();
		Console.WriteLine( "          AWL is a real-time feature that immediately pushes newly" );
		Console.WriteLine( "          discovered  addresses to the whitelist. Because of this some" );
		Console.WriteLine( "          of the addresses may not yet be visible" );
		Console.WriteLine();
	}

	static void DumpHelp()
	{
		Console.WriteLine( " ManageAWL.exe" );
		Console.WriteLine( " ManageAWL.exe /help" );
		Console.WriteLine( " ManageAWL.exe /?" );
		Console.WriteLine( "    - Show this help screen" );
		Console.WriteLine();
		
		Console.WriteLine( " ManageAWL.exe /simple" );
		Console.WriteLine( "    - Show flat address list" );
		Console.WriteLine();
		
		Console.WriteLine( " ManageAWL.exe /simple > file_path" );
		Console.WriteLine( "    - Dump flat address list to a file located at file_path" );
		Console.WriteLine();
		
		Console.WriteLine( " ManageAWL.exe /detail" );
		Console.WriteLine( "    - Show detailed address list" );
		Console.WriteLine();
		
		Console.WriteLine( " ManageAWL.exe /detail > file_path" );
		Console.WriteLine( "    - Dump detailed address list to a file located at file_path" );
		Console.WriteLine();
		
		Console.WriteLine();
	}

	/// <summary>
	/// The main entry point for the application.
	/// </summary>
	private static int Main( string[] args )
	{
		int iReturn = 1;
		
		// More than one argument is rejected with exit code 1 before any switch is examined.
		if( args.Length > 1 )
		{
			DumpHeader();
			
			Console.WriteLine( "USE: ManageAWL.exe /? for help" );
			Console.WriteLine();
			Console.WriteLine( "FAILED: Too many parameters." );
			Console.WriteLine();
			Console.WriteLine();
		}
		else if( args.Length == 0 || string.Compare( args[0], "-help", true ) == 0 || string.Compare( args[0], "/help", true ) == 0 || string.Compare( args[0], "-?" ) == 0 || string.Compare( args[0], "/?" ) == 0 )
		{
			DumpHeader();
			DumpHelp();
			iReturn = 0;
		}
		else if( string.Compare( args[0], "-simple", true ) == 0 || string.Compare( args[0], "/simple", true ) == 0 )
		{
			// Simple mode skips the header so that redirected output contains only addresses.
			iReturn = DumpAddresses( false );
		}
		else if( string.Compare( args[0], "-detail", true ) == 0 || string.Compare( args[0], "/detail", true ) == 0 )
		{
			DumpHeader();
			iReturn = DumpAddresses( true );
		}
		else
		{
			// Any unrecognised single argument falls through to here and returns 1.
			DumpHeader();
			
			Console.WriteLine( "USE: ManageAWL.exe /? for help" );
			Console.WriteLine();
			Console.WriteLine( "FAILED: Invalid parameter." );
			Console.WriteLine();
			Console.WriteLine();
		}
		
		return iReturn;
	}
	}
}
