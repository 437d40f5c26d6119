/*
 * Shows an information dialog for one installed module and lets the user start one of its commands
 * or open one of its extra files. ModulInfoAction copies connection details and module data, and
 * its constructor loads two tables through stored procedures. AddCommand then opens
 * ModulInfoWindow modally over an overlay. The window fills its labels, decodes the icon, binds
 * the extra-file list and builds one link row per command. Clicking a command queues a
 * ModulActionCommand and closes the dialog with OK. Double-clicking an extra file loads its bytes
 * over a new connection and shows it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RaldaRix.Core;
using RaldaRix.Core.Data;
using RaldaRix.Core.Stuff;
using RaldaRix.Admin;
using RaldaRix.Admin.Instance;
using RaldaRix.Admin.Overview;
using ZENVEVO.Controls;
using RaldaRix.Core.Ctrls;

namespace RaldaRix.Admin.Commands.Module
{
	#region -- class ModulInfoAction --------------------------------------------------

	/// <summary>
	/// Both queries run inside the constructor on the instance's connection, so a database error
	/// surfaces when the action is created, not when the dialog is shown.
	/// </summary>
	public class ModulInfoAction : IAction
	{
		/// <summary>
		/// Only the data source and connection string are kept, not the connection itself; the
		/// window later opens its own DBCon from this string to load files.
		/// </summary>
		string sDataSource;
		string sConnectionString;
		bool lIsLocal;

		Guid guidID;
		string sName;
		string sBeschreibung;
		Version oVersion;
		int iScriptVersion;
		DateTime dtDatum;
		byte[] bIcon;

		/// <summary>
		/// dtZusa receives the rows of section "zusa"; the window reads their FullPath column.
		/// dtCmds receives command rows whose Titel, Name, Beschreibung and Expert columns the
		/// window uses.
		/// </summary>
		DataTable dtZusa = new DataTable("Zusa");
		DataTable dtCmds = new DataTable("Cmds");

		public ModulInfoAction(ServerInstance oInst, Guid guidID, string sName, string sBeschreibung, Version oVersion, int iScriptVersion, DateTime dtDatum, byte[] bIcon)
		{
			this.sDataSource=oInst.DataSource;
			this.sConnectionString=oInst.Connection.ConnectionString;
			this.lIsLocal=oInst.IsLocal;

			this.guidID=guidID;
			this.sName=sName;
			this.sBeschreibung=sBeschreibung;
			this.oVersion=oVersion;
			this.iScriptVersion=iScriptVersion;
			this.dtDatum=dtDatum;
			this.bIcon=bIcon;

			// Zusätzliche Informationen laden
			using (DbCommand cmd=oInst.Connection.CreateProcedure("Module.dbo.ModulExtraList"))
			{
				oInst.Connection.AddParameter(cmd,"@guidModulID",DbType.Guid,0,ParameterDirection.Input,guidID);
				oInst.Connection.AddParameter(cmd,"@sSection",DbType.String,20,ParameterDirection.Input,"zusa");
				using (DbDataReader r=cmd.ExecuteReader())
				{
					dtZusa.Load(r);
				}
			}

			// Aktionen Laden
			using (DbCommand cmd=oInst.Connection.CreateProcedure("Module.dbo.ModulBefehlList"))
			{
				oInst.Connection.AddParameter(cmd,"@guidModulID",DbType.Guid,0,ParameterDirection.Input,guidID);
				using (DbDataReader r=cmd.ExecuteReader())
				{
					dtCmds.Load(r);
				}
			}
		}

		/// <summary>
		/// Returns true only when the window closes with OK, which happens only after a command
		/// link with a non-empty name was clicked and queued.
		/// </summary>
		public bool AddCommand(IWin32Window oOwner)
		{
			// The overlay lives until the dialog closes; if the owner is not a Form, null is
			// passed to CreateOverlay.
			using (OverviewWindow.CreateOverlay(oOwner as Form))
			{
				using (ModulInfoWindow wndInfo=new ModulInfoWindow(this))
				{
					return wndInfo.ShowDialog(oOwner)==DialogResult.OK;
				}
			}
		} // fun AddCommand

		public string Title { get { return "Info"; } }
		public string DataSource { get { return sDataSource; } }
		public string ConnectionString { get { return sConnectionString; } }
		public bool IsLocal { get { return lIsLocal; } }

		public Guid ID { get { return guidID; } }
		public string Name { get { return sName; } }
		public string Beschreibung { get { return sBeschreibung; } }
		public Version Version { get { return oVersion; } }
		public int ScriptVersion { get { return iScriptVersion; } }
		public DateTime Datum { get { return dtDatum; } }
		public byte[] Icon { get { return bIcon; } }

		public DataTable Zusa { get { return dtZusa; } }
		public DataTable Cmds { get { return dtCmds; } }
	} // class ModulInfoAction

	#endregion

	#region -- class ModulInfoWindow --------------------------------------------------

	public class ModulInfoWindow : Form
	{
		ModulInfoAction oInfo;
		Icon ico = null;

		/// <summary>
		/// Holds the scale factor last passed to ScaleControl; it stays at 1,1 if no scaling has
		/// happened, so the layout offsets below are then used unscaled.
		/// </summary>
		SizeF factor = new SizeF(1,1);

		public ModulInfoWindow(ModulInfoAction oInfo)
		{
			this.oInfo=oInfo;

			InitializeComponent();

			productNameLabel.Text = oInfo.Name;
			// Example: version 2.1 with ScriptVersion 0 gives "Version 2.1 (installiert am …)";
			// ScriptVersion 12345 adds " / Skript 123.45".
			productVersionLabel.Text = String.Format("Version {0}{1} (installiert am {2})", oInfo.Version, oInfo.ScriptVersion == 0 ? String.Empty : String.Format(" / Skript {0}", GetFormattedScriptVersion(oInfo.ScriptVersion)), oInfo.Datum.ToShortDateString());
			descriptionBox.Text = oInfo.Beschreibung;

			// Icon aufbauen
			if(oInfo.Icon!=null)
				using(MemoryStream stream = new MemoryStream(oInfo.Icon))
					ico = new Icon(stream,32,32);

			zusatzListe.DataSource = oInfo.Zusa;

			// Outside expert mode only rows with Expert = 0 are listed; rows are sorted by Titel.
			DataView dv = new DataView(oInfo.Cmds, ((Global.IsExpertMode)?String.Empty: "Expert = 0"),"Titel asc",DataViewRowState.CurrentRows);
			using ( dv )
			{
				// With no commands the lower bevel is hidden and the back link moves to 3 scaled
				// pixels below the top bevel.
				if ( dv.Count == 0 )
				{
					bevBottom.Visible=false;
					backLink.Location = new Point(backLink.Left, bevTop.Bottom + ProcsG.ScaleY(factor,3));
				}
				else
				{
					List<LinkLabel> links = new List<LinkLabel>();
					List<Label> texts = new List<Label>();
					// Rows start 3 scaled pixels below the top bevel, and each row advances y by
					// 16 scaled pixels.
					int y = bevTop.Bottom + ProcsG.ScaleY(factor,3);

					// Label aufbauen
					foreach ( DataRowView c in dv )
					{
						LinkLabel link = new LinkLabel();
						link.AutoSize = true;
						link.Text = ((string)c["Titel"]).Trim();
						link.Location = new Point(bevTop.Left, y);
						// The command name travels in Tag and is read back by Action_LinkClicked.
						link.Tag = c["Name"];
						link.Parent = this;
						link.LinkClicked += new LinkLabelLinkClickedEventHandler(Action_LinkClicked);

						// Description labels are not parented yet; the later loop attaches them
						// once their column is known.
						Label label = new Label();
						label.AutoSize = false;
						label.Text = (string)c["Beschreibung"];
						label.AutoEllipsis = true;

						links.Add(link);
						texts.Add(label);
						y += ProcsG.ScaleY(factor,16);
					}

					// Positionen ausrichten
					int iMaxWidth = 0;
					foreach ( LinkLabel lbl in links )
						if ( iMaxWidth < lbl.Width ) iMaxWidth = lbl.Width;
					// The description column starts 25 scaled pixels right of the widest link.
					// Example at factor 1: a widest link of 120 puts labels at x 145 with width
					// 532-145-13 = 374.
					iMaxWidth += ProcsG.ScaleX(factor,25);

					// Beschreibung anpassen
					for ( int i = 0;i < links.Count;i++ )
					{
						texts[i].Location = new Point(iMaxWidth, links[i].Top);
						texts[i].Size = new Size(ClientSize.Width - iMaxWidth - bevTop.Left , ProcsG.ScaleY(factor,13));
						texts[i].Parent = this;
					}

					// Positioniere den Unteren Rand
					bevBottom.Location = new Point(bevTop.Left, y);
					bevBottom.Visible=true;
					backLink.Location = new Point(backLink.Left, bevBottom.Bottom + ProcsG.ScaleY(factor,3));
				}
			}

			// The form height is fitted to end 13 scaled pixels below the back link.
			Size = new Size(Size.Width,backLink.Bottom + ProcsG.ScaleY(factor,13));
		} // ctor

		private string GetFormattedScriptVersion(int iScriptVersion)
		{
			if(iScriptVersion < 10000000)
				return String.Format("{0}.{1:00}", iScriptVersion / 100, iScriptVersion % 100);
			else
				return String.Format("{0}.{1}.{2}.{3}", iScriptVersion / 10000000, iScriptVersion / 100000 % 100, iScriptVersion / 1000 % 100, iScriptVersion % 1000);
		} //func GetFormattedScriptVersion
		
		/// <summary>
		/// Called only from Dispose(true); releases the decoded icon.
		/// </summary>
		private void DisposeTrue()
		{
			Procs.FreeAndNil(ref ico);
		} // proc DisposeTrue

		/// <summary>
		/// The factor is remembered so the rows built in code can be scaled like the designer
		/// controls.
		/// </summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			this.factor = factor;
		} // proc ScaleControl

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);

			if ( ico != null )
				e.Graphics.DrawIcon(ico,new Rectangle(bevTop.Left,productNameLabel.Top,32,32));

			// Schwarzer  Rand
			e.Graphics.DrawRectangle(Pens.Black,new Rectangle(0,0,ClientSize.Width-1 ,ClientSize.Height-1));
		} // proc OnPaintBackground

		private void lstZusa_DrawItem(object sender, DrawItemEventArgs e)
		{
			// Index is -1 when there is nothing to draw, so no row is read.
			if(e.Index == -1)
				return;

			Graphics g=e.Graphics;
			bool lSelected=((e.State&DrawItemState.Selected)!=0);
			DataRowView dr=(DataRowView)zusatzListe.Items[e.Index];
			string sPath=dr["FullPath"].ToString();

			e.DrawBackground();

			string sName=Path.GetFileNameWithoutExtension(sPath);
			string sExtension=Path.GetExtension(sPath);
			// dx centres the 16-pixel icon vertically: with ItemHeight 18, dx is 1 and the text
			// starts 18 pixels right of the item's left edge.
			int dx=e.Bounds.Height/2-8;

			Rectangle rct=new Rectangle(dx+e.Bounds.Left,dx+e.Bounds.Top,16,16);
			// The icon is picked by file extension, while only the name without extension is drawn
			// as text.
			g.DrawIcon(ProcsG.IconFromExtension(sExtension),rct);

			Rectangle textrct=e.Bounds;
			using (StringFormat sfor=new StringFormat(StringFormatFlags.NoWrap))
			{
				sfor.Alignment=StringAlignment.Near;
				sfor.LineAlignment=StringAlignment.Center;

				textrct.X+=(dx*2+16);
				g.DrawString(sName,zusatzListe.Font,lSelected?SystemBrushes.HighlightText:SystemBrushes.WindowText,textrct,sfor);
			} // using StringFormat
		} // proc lstZusa_DrawItem

		private void lstZusa_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				using (new RaldaRix.Core.Stuff.WaitCursor())
				{
					DataRowView drv=(DataRowView)zusatzListe.SelectedItem;
					string sFullPath=drv["FullPath"].ToString();

					if (String.IsNullOrEmpty(sFullPath))
						return;

					// A separate connection is opened from the stored string rather than reusing
					// the instance connection.
					using (DBCon con=new DBCon(oInfo.ConnectionString, true))
					{
						using (DbCommand cmd=con.CreateProcedure("Core.dbo.FileLoad"))
						{
							con.AddParameter(cmd,"@sFileName", DbType.String,0,ParameterDirection.Input,sFullPath);

							using (MemoryStream stm=new MemoryStream())
							{
								using(DbDataReader r = cmd.ExecuteReader())
								{
									// Each result row carries a byte count in column 0 and a chunk
									// in column 1; chunks are appended in row order to rebuild the
									// file.
									while(r.Read())
										stm.Write((byte[])r.GetValue(1),0,r.GetInt32(0));

									ProcsG.ShowFile(Path.GetFileName(sFullPath),stm.ToArray());
								}
							} // using MemoryStream
						} // using cmd
					} // using con
				} // using WaitCursor
			}
			catch(Exception ex)
			{
				// Any failure while loading or showing is reported in a box, and the dialog stays
				// open.
				PUExceptionBox.Show(this, "Datei konnte nicht angezeigt.", ex);
			}
		} // proc lstZusa_DoubleClick

		private void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Only the back link is wired to this handler; it closes without setting OK.
			if ( sender == backLink ) Close();
		} // event LinkLabel_LinkClicked

		private void Action_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			LinkLabel ctrl = (LinkLabel)sender;
			string p = (string)ctrl.Tag;
			// A command with an empty name leaves the dialog open and queues nothing.
			if(!String.IsNullOrEmpty(p))
			{
				CommandLoop.AddCommand(new ModulActionCommand(oInfo.DataSource, oInfo.ID, p, null));
				DialogResult=DialogResult.OK;
				Close();
			}
		} // event Action_LinkClicked

		#region Vom Designer generierter Code

		protected override void Dispose(bool disposing)
		{
			// The icon is freed before the designer components, and only on explicit disposal.
			if ( disposing )
				DisposeTrue();

			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		} // proc Dispose

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.bevTop = new TwBevel();
			this.bevBottom = new TwBevel();
			this.descriptionBox = new TwTextBox();
			this.zusatzListe = new TwListBox();
			this.backLink = new System.Windows.Forms.LinkLabel();
			this.productVersionLabel = new System.Windows.Forms.Label();
			this.productNameLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// bevTop
			// 
			this.bevTop.BackColor = System.Drawing.Color.Transparent;
			this.bevTop.BorderSide = System.Windows.Forms.Border3DSide.Middle;
			this.bevTop.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.bevTop.Location = new System.Drawing.Point(13, 91);
			this.bevTop.Name = "bevTop";
			this.bevTop.Size = new System.Drawing.Size(508, 13);
			this.bevTop.TabIndex = 5;
			this.bevTop.TabStop = false;
			// 
			// bevBottom
			// 
			this.bevBottom.BackColor = System.Drawing.Color.Transparent;
			this.bevBottom.BorderSide = System.Windows.Forms.Border3DSide.Middle;
			this.bevBottom.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.bevBottom.Location = new System.Drawing.Point(13, 127);
			this.bevBottom.Name = "bevBottom";
			this.bevBottom.Size = new System.Drawing.Size(508, 13);
			this.bevBottom.TabIndex = 6;
			this.bevBottom.TabStop = false;
			// 
			// descriptionBox
			// 
			this.descriptionBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.descriptionBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.descriptionBox.Location = new System.Drawing.Point(13, 51);
			this.descriptionBox.Multiline = true;
			this.descriptionBox.Name = "descriptionBox";
			this.descriptionBox.ReadOnly = true;
			this.descriptionBox.Size = new System.Drawing.Size(362, 34);
			this.descriptionBox.TabIndex = 2;
			this.descriptionBox.TabStop = false;
			// 
			// zusatzListe
			// 
			this.zusatzListe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.zusatzListe.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.zusatzListe.FormattingEnabled = true;
			this.zusatzListe.IntegralHeight = false;
			this.zusatzListe.ItemHeight = 18;
			this.zusatzListe.Location = new System.Drawing.Point(381, 13);
			this.zusatzListe.Name = "zusatzListe";
			this.zusatzListe.SelectedKeyValue = null;
			this.zusatzListe.Size = new System.Drawing.Size(140, 72);
			this.zusatzListe.TabIndex = 3;
			this.zusatzListe.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.lstZusa_DrawItem);
			this.zusatzListe.DoubleClick += new System.EventHandler(this.lstZusa_DoubleClick);
			// 
			// backLink
			// 
			this.backLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.backLink.AutoSize = true;
			this.backLink.Location = new System.Drawing.Point(480, 143);
			this.backLink.Name = "backLink";
			this.backLink.Size = new System.Drawing.Size(41, 13);
			this.backLink.TabIndex = 4;
			this.backLink.TabStop = true;
			this.backLink.Text = "&Zurück";
			this.backLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
			// 
			// productVersionLabel
			// 
			this.productVersionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.productVersionLabel.Location = new System.Drawing.Point(48, 29);
			this.productVersionLabel.Name = "productVersionLabel";
			this.productVersionLabel.Size = new System.Drawing.Size(327, 19);
			this.productVersionLabel.TabIndex = 7;
			this.productVersionLabel.Text = "label1";
			// 
			// productNameLabel
			// 
			this.productNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.productNameLabel.Location = new System.Drawing.Point(48, 9);
			this.productNameLabel.Name = "productNameLabel";
			this.productNameLabel.Size = new System.Drawing.Size(327, 14);
			this.productNameLabel.TabIndex = 8;
			this.productNameLabel.Text = "label1";
			// 
			// ModulInfoWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(532, 165);
			this.Controls.Add(this.productNameLabel);
			this.Controls.Add(this.productVersionLabel);
			this.Controls.Add(this.bevBottom);
			this.Controls.Add(this.bevTop);
			this.Controls.Add(this.backLink);
			this.Controls.Add(this.descriptionBox);
			this.Controls.Add(this.zusatzListe);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ModulInfoWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Info";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private TwTextBox descriptionBox;
		private TwListBox zusatzListe;
		private System.Windows.Forms.LinkLabel backLink;
		private TwBevel bevBottom;
		private TwBevel bevTop;
		private System.Windows.Forms.Label productVersionLabel;
		private System.Windows.Forms.Label productNameLabel;
	} // class ModulInfoWindow

	#endregion
}
