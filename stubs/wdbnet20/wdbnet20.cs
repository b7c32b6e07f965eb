// Stand-in for IMF Tune's WDB database library (wdbnet20, a COM interop assembly that cannot be had here).
// It reads an XML file: <wdb> holds the top-level <rec id="0x..."> records; a <prop id="0x..."> holds
// a value (its text) or a collection of its child elements (<rec> records, <item> strings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace wdbnet20
{
	public enum WDBInitFlags {}

	public enum WDBID {}

	public interface IWDB
	{
		void Initialize( string path, WDBInitFlags flags );
		void ReadFirst( WDBRec rec, WDBID id, int flags );
		void ReadNext( WDBRec rec, WDBID id );
		void Close();
	}

	public interface IWDBRec
	{
		object get_PropDat( WDBID id );
	}

	public interface WDBRec : IWDBRec {}

	public interface IWDBCollection : IEnumerable
	{
		int Count { get; }
		object this[ int index ] { get; }
	}

	public class WDBFileClass : IWDB
	{
		private XmlElement pRoot;

		public void Initialize( string path, WDBInitFlags flags )
		{
			XmlDocument pDoc = new XmlDocument();
			pDoc.Load( path );
			pRoot = pDoc.DocumentElement;
		}

		public void ReadFirst( WDBRec rec, WDBID id, int flags )
		{
			Read( rec, pRoot.FirstChild, id );
		}

		public void ReadNext( WDBRec rec, WDBID id )
		{
			Read( rec, ((WDBRecClass)rec).pElement.NextSibling, id );
		}

		public void Close()
		{
			pRoot = null;
		}

		private static void Read( WDBRec rec, XmlNode pNode, WDBID id )
		{
			((WDBRecClass)rec).pElement = WDBRecClass.Find( pNode, "rec", id );
		}
	}

	public class WDBRecClass : WDBRec
	{
		internal XmlElement pElement;

		internal static XmlElement Find( XmlNode pNode, string sName, WDBID id )
		{
			for( ; pNode != null; pNode = pNode.NextSibling )
			{
				if( pNode.Name == sName && (WDBID)Convert.ToInt32( ((XmlElement)pNode).GetAttribute( "id" ), 16 ) == id )
				{
					return (XmlElement)pNode;
				}
			}

			throw new COMException( "Not found: " + id.ToString( "X" ), unchecked( (int)0x80070490 ) );
		}

		public object get_PropDat( WDBID id )
		{
			XmlElement pProp = Find( pElement.FirstChild, "prop", id );

			if( pProp.SelectNodes( "*" ).Count == 0 )
			{
				return pProp.InnerText;
			}

			WDBCollection pList = new WDBCollection();

			foreach( XmlElement pChild in pProp.SelectNodes( "*" ) )
			{
				pList.Add( pChild.Name == "rec" ? new WDBRecClass { pElement = pChild } : pChild.InnerText );
			}

			return pList;
		}
	}

	internal class WDBCollection : List<object>, IWDBCollection
	{
	}
}
