/*
 * Shows a query result in two read-only grids, one for the data rows and one for the column
 * schema, with only one visible at a time. Init must run before anything else, because it builds
 * both tables, creates typed grid columns, binds them and shows the data grid. Both grids share
 * the formatting, painting, mouse and context-menu handlers. Those handlers act on whichever grid
 * is visible, through Current. A multi-cell copy packs the selection into a two-dimensional array
 * and exports it through the nested MatrixDataReader as tab-separated text. SaveToDisk writes
 * either table as CSV or XML, or writes the XML schema of the data.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Text;
using System.Globalization;
using RaldaRix.Core.Stuff;
using RaldaRix.Core.Data;
using ZENVEVO.Controls;

namespace LanvoTro.PUDataBase
{
	public partial class ConSqlExecQuery : UserControl
	{
		/// <summary>
		/// Both tables stay null until Init runs, so the copy, export and header code all depend on
		/// Init having been called.
		/// </summary>
		private TwDataTable dtData, dtCols;

		public ConSqlExecQuery()
		{
			InitializeComponent();
			this.TabStop=false;

			// Both grids fill the whole control and overlap each other, so visibility alone
			// decides which one the user sees.
			grdData.Dock=DockStyle.Fill;
			grdCols.Dock=DockStyle.Fill;
		} // ctor

		public void Init(DataColumn[] oCols, DataTable dtCols)
		{
			dtData=new TwDataTable("Data");
			dtData.Columns.AddRange(oCols);

			this.dtCols=new TwDataTable("Schema");
			// The rows of the schema table passed in are loaded into the control's own
			// TwDataTable, so export can use that table's WriteCsv.
			using(DataTableReader dtr=dtCols.CreateDataReader())
				this.dtCols.Load(dtr);

			// this.dtCols is assigned just above because GenerateColumns reads its rows as
			// per-column definitions.
			GenerateColumns(grdCols,this.dtCols);
			GenerateColumns(grdData,dtData);

			grdCols.DataSource=this.dtCols;
			grdData.DataSource=dtData;

			ShowData();
		} // proc Init

		private void GenerateColumns(DataGridView grd,DataTable dt)
		{
			// Automatic generation is off so that binding the DataSource does not add a second set
			// of columns.
			grd.AutoGenerateColumns=false;
			int iDefRowIndex=0;
			DataColumn[] oColumns=new DataColumn[dt.Columns.Count];
			dt.Columns.CopyTo(oColumns,0);
			foreach(DataColumn dcCur in oColumns)
			{
				DataGridViewTextBoxColumn tc=new DataGridViewTextBoxColumn();
				tc.DataPropertyName=dcCur.ColumnName;
				if (dcCur.ExtendedProperties["HeaderText"]==null)
					tc.HeaderText=dcCur.ColumnName;
				else
					tc.HeaderText=dcCur.ExtendedProperties["HeaderText"].ToString();
				grd.Columns.Add(tc);

				// The nth column is paired with the nth row of the schema field, not of dt. Once
				// those rows run out, dr stays null and decimals fall back to three places.
				DataRow dr=null;
				if (iDefRowIndex<dtCols.Rows.Count)
					dr=dtCols.Rows[iDefRowIndex++];

				SetColumnCellStyle(dcCur.DataType,tc.CellTemplate.Style,dr);
			}
		} // proc GenerateColumns

		/// <summary>
		/// Picks alignment, number format and wrapping from the column's CLR type. Types not listed
		/// here, such as string or DateTime, keep the default style.
		/// </summary>
		private void SetColumnCellStyle(Type oType,DataGridViewCellStyle oStyle,DataRow oDef)
		{
			if (oType==typeof(byte[]))
			{
				oStyle.Alignment=DataGridViewContentAlignment.MiddleLeft;
			}
			else if (oType==typeof(float) || oType==typeof(double))
			{
				oStyle.Alignment=DataGridViewContentAlignment.MiddleRight;
				oStyle.Format="#,##0.000";
				oStyle.WrapMode=DataGridViewTriState.False;
			}
			else if (oType==typeof(decimal))
			{
				// With NumericScale 2 the format becomes "#,##0.00", so 1234.5 shows as 1,234.50.
				// With scale 0 it becomes "#,##0".
				if (oDef!=null && oDef.Table.Columns.Contains("NumericScale"))
				{
					short iScale=Convert.ToInt16(oDef["NumericScale"]);
					if (iScale!=0)
					{
						oStyle.Alignment=DataGridViewContentAlignment.MiddleRight;
						oStyle.Format="#,##0."+new string('0',iScale);
						oStyle.WrapMode=DataGridViewTriState.False;
					}
					else
					{
						oStyle.Alignment=DataGridViewContentAlignment.MiddleRight;
						oStyle.Format="#,##0";
						oStyle.WrapMode=DataGridViewTriState.False;
					}
				}
				else
				{
					oStyle.Alignment=DataGridViewContentAlignment.MiddleRight;
					oStyle.Format="#,##0.000";
					oStyle.WrapMode=DataGridViewTriState.False;
				}
			}
			else if (oType==typeof(byte)
				|| oType==typeof(sbyte)
				|| oType==typeof(ushort)
				|| oType==typeof(short)
				|| oType==typeof(uint)
				|| oType==typeof(int)
				|| oType==typeof(ulong)
				|| oType==typeof(long))
			{
				oStyle.Alignment=DataGridViewContentAlignment.MiddleRight;
				oStyle.Format="#,##0";
				oStyle.WrapMode=DataGridViewTriState.False;
			}
		} // func SetColumnCellStyle

		private void grdData_CellFormatting(object sender,DataGridViewCellFormattingEventArgs e)
		{
			// Both grids use this handler. A database null shows as "(null)" on the tooltip
			// colours, and FormattingApplied stops any further formatting.
			if (e.Value is DBNull)
			{
				e.Value="(null)";
				e.CellStyle.BackColor=SystemColors.Info;
				e.CellStyle.ForeColor=SystemColors.InfoText;
				e.CellStyle.Alignment=DataGridViewContentAlignment.MiddleLeft;

				e.FormattingApplied=true;
			}
			else if (e.Value is byte[])
			{
				byte[] bValue=(byte[])e.Value;
				// An array of 150 bytes passes 0 and 97 to BytesToHex and gets "..." appended. An
				// array of 100 bytes or fewer is converted whole, and either result is prefixed
				// with "0x".
				e.Value="0x"+(bValue.Length > 100 ? Procs.BytesToHex(bValue,0,97)+"..." : Procs.BytesToHex(bValue));
				e.FormattingApplied=true;
			}
		} // event grdData_CellFormatting

		public void ShowData()
		{
			grdData.Visible=true;
			grdCols.Visible=false;
			grdData.Focus();
		} // proc ShowData

		public void ShowCols()
		{
			grdCols.Visible=true;
			grdData.Visible=false;
			grdCols.Focus();
		} // proc ShowCols

		public void SaveToDisk()
		{
			if (diaExport.ShowDialog(this)==DialogResult.OK)
			{
				try
				{
					// FilterIndex is 1-based and follows the order of the five entries in the
					// export dialog's filter.
					switch(diaExport.FilterIndex)
					{
						case 1: // Daten als csv
							// Only Ctrl pressed on its own counts, so Ctrl+Shift still passes
							// true.
							if (Control.ModifierKeys!=Keys.Control)
								dtData.WriteCsv(diaExport.FileName,true);
							else
								dtData.WriteCsv(diaExport.FileName,false);
							break;
						case 2: // Schema als csv
							if (Control.ModifierKeys!=Keys.Control)
								dtCols.WriteCsv(diaExport.FileName,true);
							else
								dtCols.WriteCsv(diaExport.FileName,false);
							break;
						case 3: // Daten als xml
							dtData.WriteXml(diaExport.FileName);
							break;
						case 4: // Schema als xml
							dtCols.WriteXml(diaExport.FileName);
							break;
						case 5: // Xml-Schema der Daten
							dtData.WriteXmlSchema(diaExport.FileName);
							break;
						default:
							PUMessageBox.ShowMessage(this,"Es wurde keine Export definiert.");
							break;
					}
				}
				catch (Exception e)
				{
					PUExceptionBox.Show(this,"Speichern der Daten fehlgeschlagen.",e);
				}
			}
		} // proc SaveToDisk

		private string GetCellValue(object value)
		{
			if (value==null)
				return "(null)";
			else
				return value.ToString();
		} // func GetCellValue

		private void mnuCopyCell_Click(object sender,EventArgs e)
		{
			CopyCell();
		} // event mnuCopyCell_Click

		private void CopyCell()
		{
			// A single cell copies its formatted value, so "(null)" and the shortened hex text are
			// copied exactly as they are displayed.
			if (Current.SelectedCells.Count==1)
			{
				string sValue=GetCellValue(Current.SelectedCells[0].FormattedValue);
				if (!String.IsNullOrEmpty(sValue))
					Clipboard.SetText(sValue);
			}
			else if (Current.SelectedCells.Count>1)
			{
				try
				{
					// These four values form the bounding box of the selection. For cells at
					// column/row (2,5) and (4,6), the box is columns 2 to 4 and rows 5 to 6, which
					// gives a 3×2 matrix.
					int iC1=Int32.MaxValue;
					int iC2=0;
					int iR1=Int32.MaxValue;
					int iR2=0;

					foreach(DataGridViewCell c in Current.SelectedCells)
					{
						if (iC1>c.ColumnIndex) iC1=c.ColumnIndex;
						if (iC2<c.ColumnIndex) iC2=c.ColumnIndex;
						if (iR1>c.RowIndex) iR1=c.RowIndex;
						if (iR2<c.RowIndex) iR2=c.RowIndex;
					}
					// The matrix is indexed [column,row]. Positions inside the box that were not
					// selected stay null.
					object[,] oValues=new object[iC2-iC1+1,iR2-iR1+1];

					foreach(DataGridViewCell c in Current.SelectedCells)
						oValues[c.ColumnIndex-iC1,c.RowIndex-iR1]=c.Value;

					using(StringWriter sw=new StringWriter())
					{
						// The tab separator lets the copied block paste as separate cells into a
						// spreadsheet.
						DBConExtra.ExportToCsv(new MatrixDataReader(oValues),sw,false,(CultureInfo)null,'\t');
						Clipboard.SetText(sw.GetStringBuilder().ToString());
					}
				}
				catch (Exception e2)
				{
					PUExceptionBox.Show(this,"Fehler beim Kopieren der Zellen.",e2);
				}
			}
		} // func CopyCell

		private void menuCopyHeaders_Click(object sender,EventArgs e)
		{
			string[] sHeader=new string[Current.ColumnCount];
			// Without rows there are no cells to select, so every header is copied. Otherwise only
			// the columns that have a selected cell are copied, in column order, for example
			// "[Id], [Name]".
			if (Current.Rows.Count==0) // Copy all Titles
			{
				foreach(DataGridViewColumn c in Current.Columns)
					sHeader[c.Index]=c.HeaderText;
			}
			else // Copy header of cell title
			{
				foreach(DataGridViewCell c in Current.SelectedCells)
					sHeader[c.ColumnIndex]=Current.Columns[c.ColumnIndex].HeaderText;
			}

			StringBuilder sbBuf=new StringBuilder();
			for(int i=0;i<sHeader.Length;i++)
			{
				if (!String.IsNullOrEmpty(sHeader[i]))
				{
					if (sbBuf.Length>0) sbBuf.Append(", ");
					sbBuf.Append('[').Append(sHeader[i]).Append(']');
				}
			}
			Clipboard.SetText(sbBuf.ToString());
		} // event menuCopyHeaders_Click

		private void menuGrid_Opening(object sender,CancelEventArgs e)
		{
			// Cell copy is hidden while the visible grid has no rows.
			mnuCopyCell.Visible=Current.Rows.Count>0;
			// Opening is cancelled when rows exist but no cell is selected, so the header copy
			// never runs with an empty selection.
			e.Cancel=Current.Rows.Count>0 && Current.SelectedCells.Count==0;
		} // event menuGrid_Opening

		private void Grid_CellMouseDown(object sender,DataGridViewCellMouseEventArgs e)
		{
			DataGridView grd=sender as DataGridView;
			if (e.ColumnIndex>=0 && e.RowIndex>=0
				&& grd!=null)
			{
				// A press on a cell that is not yet selected moves the current cell there, so the
				// context menu acts on it. A press on an already selected cell keeps a multi-cell
				// selection intact.
				DataGridViewCell c=grd[e.ColumnIndex,e.RowIndex];
				if(!c.Selected) grd.CurrentCell=c;
			}
		} // event DataGrid_CellMouseDown

		private void Grid_CellPainting(object sender,DataGridViewCellPaintingEventArgs e)
		{
			// Only row headers, which have column index -1, are painted here. They show the
			// 1-based row number right-aligned, and every other cell is left to the default
			// painting.
			if (e.ColumnIndex==-1 && e.RowIndex>=0)
			{
				e.PaintBackground(e.ClipBounds,(e.State & DataGridViewElementStates.Selected)!=0);
				Rectangle rcText=e.CellBounds;
				rcText.Inflate(-3,-3);
				using(StringFormat fmt=new System.Drawing.StringFormat(StringFormat.GenericDefault))
				{
					fmt.Alignment=StringAlignment.Far;
					fmt.LineAlignment=StringAlignment.Center;
					fmt.Trimming=StringTrimming.None;
					fmt.FormatFlags=System.Drawing.StringFormatFlags.NoWrap;
					// Both grids use grdData's font for the row numbers.
					e.Graphics.DrawString(Convert.ToString(e.RowIndex+1),grdData.Font,SystemBrushes.WindowText,rcText,fmt);
				}
				e.Handled=true;
			}
			else
				e.Handled=false;
		} // event DataGrid_CellPainting

		private void Grid_CurrentCellChanged(object sender,EventArgs e)
		{
		} // event DataGrid_CurrentCellChanged

		private void Grid_Enter(object sender,EventArgs e)
		{
			Grid_CurrentCellChanged(sender,e);
		} // event Grid_Enter

		public bool DataVisible { get { return grdData.Visible; } }
		public bool ColsVisible { get { return grdCols.Visible; } }

		public DataTable Data { get { return dtData; } }

		/// <summary>
		/// When the data grid is visible it takes precedence, otherwise the schema grid is used.
		/// </summary>
		private DataGridView Current { get { return DataVisible ? grdData : grdCols; } }

		private void grdData_KeyDown(object sender,KeyEventArgs e)
		{
			if (e.Control && e.KeyCode==Keys.C)
				CopyCell();
		} // event grdData_KeyDown

		private void grdData_KeyPress(object sender,KeyPressEventArgs e)
		{
		} // event grdData_KeyPress

		private void grdData_PreviewKeyDown(object sender,PreviewKeyDownEventArgs e)
		{
			// Every Ctrl combination is marked as an input key, so KeyDown sees Ctrl+C and can run
			// CopyCell.
			if (e.Control) e.IsInputKey=true;
		} // event grdData_PreviewKeyDown

		/// <summary>
		/// Shows an object[,] as a forward-only reader. The first dimension is the fields and the
		/// second is the rows, and RecordsAffected doubles as the row count.
		/// </summary>
		private class MatrixDataReader : IDataReader
		{
			private object[,] oMatrix;
			/// <summary>
			/// The reader starts before the first row, so Read has to be called before any value is
			/// taken.
			/// </summary>
			private int iRowIndex=-1;

			public MatrixDataReader(object[,] oMatrix)
			{
				this.oMatrix=oMatrix;
			} // ctor

			public void Dispose()
			{
			} // proc Dispose    

			public int Depth { get { return 0; } }
			public bool IsClosed { get { return false; } }
			public int RecordsAffected { get { return oMatrix.GetUpperBound(1)+1; } }

			public void Close()
			{
			} // prc Close

			public DataTable GetSchemaTable()
			{
				return null;
			} // proc GetSchemaTable

			public bool NextResult()
			{
				return false;
			} // proc NextResult

			public bool Read()
			{
				// For a matrix with 2 rows, the calls return true, true and then false.
				return ++iRowIndex<RecordsAffected;
			} // proc Read

			public int FieldCount { get { return oMatrix.GetUpperBound(0)+1; } }

			public bool GetBoolean(int i)
			{
				return (bool)GetValue(i);
			} // prc GetBoolean

			public byte GetByte(int i)
			{
				return (byte)GetValue(i);
			} // func GetByte

			public char GetChar(int i)
			{
				return (char)GetValue(i);
			} // func GetChar

			public DateTime GetDateTime(int i)
			{
				return (DateTime)GetValue(i);
			} // func GetDateTime

			public decimal GetDecimal(int i)
			{
				return (decimal)GetValue(i);
			} // func GetDecimal

			public double GetDouble(int i)
			{
				return (double)GetValue(i);
			} // func GetDouble

			public float GetFloat(int i)
			{
				return (float)GetValue(i);
			} // func GetFloat

			public Guid GetGuid(int i)
			{
				return (Guid)GetValue(i);
			} // func GetGuid

			public short GetInt16(int i)
			{
				return (Int16)GetValue(i);
			} // func GetInt16

			public int GetInt32(int i)
			{
				return (Int32)GetValue(i);
			} // func GetInt32

			public long GetInt64(int i)
			{
				return (Int64)GetValue(i);
			} // proc GetInt64

			public string GetString(int i)
			{
				return (string)GetValue(i);
			} // func GetString

			public long GetBytes(int i,long fieldOffset,byte[] buffer,int bufferoffset,int length)
			{
				throw new Exception("The method or operation is not implemented.");
			} // func GetBytes

			public long GetChars(int i,long fieldoffset,char[] buffer,int bufferoffset,int length)
			{
				throw new Exception("The method or operation is not implemented.");
			} // func GetChars

			public IDataReader GetData(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			} // func GetData

			public string GetName(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			} // func GetName

			public int GetOrdinal(string name)
			{
				throw new Exception("The method or operation is not implemented.");
			} // func GetOrdinal

			public string GetDataTypeName(int i)
			{
				return GetFieldType(i).Name;
			} // proc GetDataTypeName

			/// <summary>
			/// Scans column i for its first non-null value. If every row is null, the result is
			/// typeof(DBNull).
			/// </summary>
			public Type GetFieldType(int i)
			{
				Type oR=null;
				for(int j=0;j<RecordsAffected;j++)
				{
					if (oMatrix[i,j]!=null)
					{
						oR=oMatrix[i,j].GetType();
						break;
					}
				}
				if (oR!=null)
					return oR.GetType();
				else
					return typeof(DBNull);
			} // proc GetFieldType

			public object GetValue(int i)
			{
				// This is only valid after Read has returned true, because iRowIndex is -1 before
				// the first call.
				return oMatrix[i,iRowIndex];
			} // func GetValue 

			public int GetValues(object[] values)
			{
				throw new Exception("The method or operation is not implemented.");
			} // func GetValues

			public bool IsDBNull(int i)
			{
				// A null entry, such as an unselected cell inside the copied box, counts as a
				// database null here.
				return GetValue(i)==null || GetValue(i) is DBNull;
			} // func IsDBNull

			public object this[string name]
			{
				get { throw new Exception("The method or operation is not implemented."); }
			} // prop this

			public object this[int i]
			{
				get { return GetValue(i); }
			} // prop this
		} // class MatrixDataReader
	} // class ConSqlExecQuery
} // namespace LanvoTro.PUDataBase
