using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace wdevtypes
{
	/// <summary>
	/// Helpers for reading WDB records.
	/// </summary>
	public class wdbdefs
	{
	/// <summary>
	/// Only a COMException with this code counts as a missing property; any other failure,
	/// including unparsable text, still throws.
	/// </summary>
	private const int WDBERR_NOTFOUND = unchecked( (int)0x80070490 );

	/// <summary>
	/// Reads a record's property as a 64-bit number; leaves uiValue as it was where the record lacks it.
	/// </summary>
	public static bool ReadRecQWORD( wdbnet20.IWDBRec pRec, wdbnet20.WDBID id, ref ulong uiValue )
	{
		try
		{
			uiValue = Convert.ToUInt64( pRec.get_PropDat( id ), CultureInfo.InvariantCulture );
		}
		catch( COMException _ce ) when( _ce.ErrorCode == WDBERR_NOTFOUND )
		{
			return false;
		}

		return true;
	}
	}
}
