/*
 * Keeps named connection strings grouped under a provider key, together with a remembered last
 * connection, and round-trips them through XML. ConnectPersistInfoData maps each provider to a
 * list of ConnectPersistInfo entries. Add inserts a new entry or updates one with the same name
 * ignoring case. Store and Load translate that map to and from "provider"/"datasource" nodes, and
 * both the DataAsString property and the IObjectSerialize Write/Read members go through them.
 * Clone passes through the string form, so the copy gets freshly built entries.
 * SqlCeDataSourceEditor is a modal property-grid editor that picks an .sdf file and rewrites paths
 * under the app's DataDirectory to the |DataDirectory| form.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;

using Neo.Lib.Stuff;

namespace RaldaRix.Core
{
	#region -- class ConnectPersistInfo -----------------------------------------------

	/// <summary>
	/// Entries order by Name ignoring case, which is the order List.Sort in Add relies on.
	/// </summary>
	public class ConnectPersistInfo : IComparable<ConnectPersistInfo>
	{
		string sName;
		string sConnectionString;

		internal ConnectPersistInfo( string sName, string sConnectionString )
		{
			this.sName = sName;
			this.sConnectionString = sConnectionString;
		} // ctor

		#region -- IComparable<ConnectPersistInfo> Member ------------------------------

		int IComparable<ConnectPersistInfo>.CompareTo( ConnectPersistInfo other )
		{
			// Case-insensitive, so "Main" and "MAIN" compare as 0; Add uses the same rule to spot
			// an existing entry.
			return String.Compare( sName, other.Name, true );
		} // func IComparable<ConnectPersistInfo>.CompareTo

		#endregion

		public override string ToString()
		{
			return sName;
		} // proc ToString

		public string Name { get { return sName; } set { sName = value; } }
		public string ConnectionString { get { return sConnectionString; } set { sConnectionString = value; } }
	} // class ConnectPersistInfo

	#endregion

	#region -- class ConnectPersistInfoData -------------------------------------------


	public class ConnectPersistInfoData : RaldaRix.Core.Data.IObjectSerialize
	{
		public event EventHandler Changed;

		/// <summary>
		/// Provider keys use the default case-sensitive comparer; lists built by Add stay sorted,
		/// while lists filled by Load keep the document order.
		/// </summary>
		Dictionary<string, List<ConnectPersistInfo>> oData = new Dictionary<string, List<ConnectPersistInfo>>();
		/// <summary>
		/// Null or empty means Store writes no "lastconnection" node.
		/// </summary>
		string sLastConnection = null;

		public ConnectPersistInfoData()
		{
		} // ctor

		/// <summary>
		/// Lazily creates the instance in the section value at sValuePath, so later calls with the
		/// same path return that same object.
		/// </summary>
		public static ConnectPersistInfoData FromAppData( RaldaRix.Core.Data.AppDataSectionInstance oInst, string sValuePath )
		{
			if (oInst.Values[sValuePath] == null)
				oInst.Values[sValuePath] = new ConnectPersistInfoData();
			return (ConnectPersistInfoData)oInst.Values[sValuePath];
		} // func FromAppData

		/// <summary>
		/// Null or empty input gives an empty set; parse errors are swallowed, keeping whatever
		/// Load had added before the failure.
		/// </summary>
		public ConnectPersistInfoData( string sDataAsString )
		{
			if (!String.IsNullOrEmpty( sDataAsString ))
			{
				try
				{
					SetDataAsString( sDataAsString );
				}
				catch (Exception)
				{
				}
			}
		} // ctor

		/// <summary>
		/// Appends to oRoot without clearing it: an optional "lastconnection" node, then one
		/// "provider" node per key whose "datasource" children hold the name as an attribute and
		/// the connection string as text.
		/// </summary>
		private void Store( NeoXmlNode oRoot )
		{
			if (!String.IsNullOrEmpty( sLastConnection ))
				oRoot.Add( "lastconnection", false ).AsString = sLastConnection;

			foreach (string c in oData.Keys)
			{
				NeoXmlNode xSubRoot = oRoot.Add( "provider", true );
				xSubRoot.SetAttributeAsString( "name", c );

				foreach (ConnectPersistInfo oCon in oData[c])
				{
					NeoXmlNode xSubSubRoot = xSubRoot.Add( "datasource", true );
					xSubSubRoot.SetAttributeAsString( "name", oCon.Name );
					xSubSubRoot.AsString = oCon.ConnectionString;
				}
			}
		} // proc Store

		/// <summary>
		/// Merges into existing data rather than replacing it: providers with an empty name are
		/// skipped, and entries are appended without a duplicate-name check.
		/// </summary>
		private void Load( NeoXmlNode oRoot )
		{
			if (oRoot == null)
				return;

			// Always overwritten, so it becomes null when the node is absent.
			sLastConnection = oRoot.GetNodeValueAsString( "lastconnection", null );

			foreach (NeoXmlNode xSubProvider in oRoot.Find( "provider" ))
			{
				String sProvider = xSubProvider.GetAttributeAsString( "name", null );
				if (!String.IsNullOrEmpty( sProvider ))
				{
					List<ConnectPersistInfo> oSubRoot;
					if (!oData.TryGetValue( sProvider, out oSubRoot ))
						oData.Add( sProvider, oSubRoot = new List<ConnectPersistInfo>() );

					foreach (NeoXmlNode xSubDataSource in xSubProvider.Find( "datasource" ))
						oSubRoot.Add( new ConnectPersistInfo( xSubDataSource.GetAttributeAsString( "name", null ), xSubDataSource.AsString ) );
				}
			}
		} // proc Load

		private void SetDataAsString( string sValue )
		{
			NeoXmlNode oNode = NeoXmlNode.FromString( sValue );
			Load( oNode );
		} // proc SetDataAsString

		private string GetDataAsString()
		{
			NeoXmlNode oNode = NeoXmlNode.FromNew( "connectiondata" );
			Store( oNode );
			return oNode.SaveToString();
		} // proc GetDataAsString

		/// <summary>
		/// The setter merges via Load and does not clear existing providers first.
		/// </summary>
		public string DataAsString { get { return GetDataAsString(); } set { SetDataAsString( value ); } }

		/// <summary>
		/// Example: with "Main" stored, Add(p, "MAIN", "x") renames that entry to "MAIN" and
		/// replaces its string instead of adding a second one. Does not raise Changed.
		/// </summary>
		public void Add( string sProvider, string sName, string sConnectionString )
		{
			List<ConnectPersistInfo> oList;
			if (!oData.TryGetValue( sProvider, out oList ))
				oData[sProvider] = oList = new List<ConnectPersistInfo>();

			ConnectPersistInfo oConPersist = null;
			foreach (ConnectPersistInfo c in oList)
			{
				if (String.Compare( c.Name, sName, true ) == 0)
				{
					oConPersist = c;
					break;
				}
			}
			if (oConPersist == null)
			{
				oList.Add( new ConnectPersistInfo( sName, sConnectionString ) );
				// Re-sorts after each insert so the list stays ordered by name ignoring case.
				oList.Sort();
			}
			else
			{
				oConPersist.Name = sName;
				oConPersist.ConnectionString = sConnectionString;
			}
		} // proc Add

		/// <summary>
		/// Only Reset calls this here; after Add or property sets, the caller must raise it.
		/// </summary>
		public void OnChanged()
		{
			if (Changed != null)
				Changed( this, EventArgs.Empty );
		}

		#region -- IObjectSerialize Member --------------------------------------------

		RaldaRix.Core.Data.IObjectSerialize RaldaRix.Core.Data.IObjectSerialize.Clone()
		{
			return new ConnectPersistInfoData( DataAsString );
		} // proc RaldaRix.Core.Data.IObjectSerialize.Clone

		/// <summary>
		/// Empties all providers and the last connection, then notifies listeners.
		/// </summary>
		void RaldaRix.Core.Data.IObjectSerialize.Reset()
		{
			oData.Clear();
			sLastConnection = null;
			OnChanged();
		} // proc RaldaRix.Core.Data.IObjectSerialize.Reset

		void RaldaRix.Core.Data.IObjectSerialize.Write( NeoXmlNode xml )
		{
			Store( xml );
		} // proc RaldaRix.Core.Data.IObjectSerialize.Write

		void RaldaRix.Core.Data.IObjectSerialize.Read( NeoXmlNode xml )
		{
			Load( xml );
		} // proc RaldaRix.Core.Data.IObjectSerialize.Read

		#endregion

		/// <summary>
		/// Returns a new array, so callers cannot change the stored list; a null or unknown
		/// provider yields an empty array.
		/// </summary>
		public ConnectPersistInfo[] this[string sProvider]
		{
			get
			{
				List<ConnectPersistInfo> oList;
				if (sProvider != null && oData.TryGetValue( sProvider, out oList ))
					return oList.ToArray();
				else
					return new ConnectPersistInfo[0];
			}
		} // prop this

		public string LastConnectionString { get { return sLastConnection; } set { sLastConnection = value; } }
	} // class ConnectPersistInfoData

	#endregion

	#region -- class SqlCeDataSourceEditor --------------------------------------------

	public class SqlCeDataSourceEditor : UITypeEditor
	{
		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			OpenFileDialog oOpenDia = new OpenFileDialog();
			oOpenDia.AddExtension = true;
			oOpenDia.CheckFileExists = true;
			oOpenDia.DefaultExt = "sdf";
			oOpenDia.FileName = value as string;
			oOpenDia.Filter = "Sql Server Compact Database File (*.sdf)|*.sdf|Alle Dateien (*.*)|*.*";
			oOpenDia.FilterIndex = 0;

			if (oOpenDia.ShowDialog() == DialogResult.OK)
			{
				string sDataDir = AppDomain.CurrentDomain.GetData( "DataDirectory" ) as string;
				string sFileName = oOpenDia.FileName;
				// Example: DataDirectory "C:\Data" and file "C:\Data\db.sdf" give
				// "|DataDirectory|\db.sdf"; the prefix match ignores case.
				if (!String.IsNullOrEmpty( sDataDir ) && sFileName.StartsWith( sDataDir, StringComparison.CurrentCultureIgnoreCase ))
					return @"|DataDirectory|" + sFileName.Substring( sDataDir.Length );
				else
					return sFileName;
			}
			// Reached on cancel, leaving the property value unchanged.
			return value;
		} // proc EditValue

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		} // proc GetEditStyle
	} // class SqlCeDataSourceEditor

	#endregion
}
