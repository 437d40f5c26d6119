/*
 * Static helpers for showing an exception viewer and a modal text prompt. The parameterless
 * ShowException picks an owner form and moves to its UI thread when needed. The Input overloads
 * funnel into one that builds frmInput, attaches an optional validator, and writes the text back
 * only on OK.
 */
using System;
using System.Windows.Forms;

using RaldaRix.Core.StdDialogs;

namespace RaldaRix.Core
{
	public static class StdDias
	{
		public static void ShowException( this Exception e )
		{
			Form frm = Form.ActiveForm;
			// Whenever some form is active, the first open form becomes the owner instead; with no
			// active form, frm stays null and the viewer has no owner.
			if (frm != null && Application.OpenForms.Count > 0)
				frm = Application.OpenForms[0];

			// Re-posts itself on the owner's thread and returns at once without waiting for the
			// dialog.
			if (frm != null && frm.InvokeRequired)
				frm.BeginInvoke( new Action<Exception>( ShowException ), e );
			else
			{
				using (frmExceptionViewer edt = new frmExceptionViewer())
				{
					edt.SetData( e, frm == null );
					// An Abort result ends the whole process with exit code 1.
					if (edt.ShowDialog( frm ) == DialogResult.Abort)
						Environment.Exit( 1 );
				}
			}
		} // proc ShowException

		public static void ShowException( this Exception e, IWin32Window oOwner, string sText )
		{
			try
			{
				using (frmExceptionViewer edt = new frmExceptionViewer())
				{
					edt.SetData( sText, e );
					edt.ShowDialog( oOwner );
				}
			}
			catch (ObjectDisposedException)
			{
				// Select All aus Control Menu kann diese Exection auslösen, 
				// es wird nur die Toolbox mittig auf dem Bildschirm angezeigt
			}
		} // proc ShowException

		[Obsolete("Verwende Exception.ShowException")]
		public static void ShowException( IWin32Window oOwner, string sText, Exception e )
		{
			ShowException( e, oOwner, sText );	
		} // proc ShowException

		#region -- class frmInput -------------------------------------------------------

		public delegate bool InputValidateDelegate( string sCurrentText );

		public static bool Input(string sTitle, string sLabel, int iMaxLength,ref string sText)
		{
			return Input( null, sTitle, sLabel, iMaxLength, ref sText );
		} // func Input

		public static bool Input(IWin32Window oOwner , string sTitle, string sLabel, int iMaxLength, ref string sText)
		{
			return Input( oOwner, sTitle, sLabel, iMaxLength, ref sText, null );
		} // func Input

		public static bool Input(IWin32Window oOwner, string sTitle, string sLabel, int iMaxLength, ref string sText, InputValidateDelegate procValidate)
		{
			return Input(oOwner, sTitle, sLabel, iMaxLength, false, ref sText, procValidate);
		} // func Input

		/// <summary>
		/// sText goes in as the start text and is overwritten only when the dialog closes with OK;
		/// otherwise it keeps its value and false is returned.
		/// </summary>
		public static bool Input(IWin32Window oOwner, string sTitle, string sLabel, int iMaxLength, bool lUseSystemPasswordChar, ref string sText, InputValidateDelegate procValidate)
		{
			using (frmInput oInput = new frmInput( sTitle, sLabel, sText, iMaxLength, lUseSystemPasswordChar ))
			{
				if (procValidate != null)
					oInput.InputValidate += procValidate;

				if (oInput.ShowDialog( oOwner ) == DialogResult.OK)
				{
					sText = oInput.GetInputText();
					return true;
				}
				else
					return false;
			}
		} // func Input

		#endregion
	} // class StdDias
}
