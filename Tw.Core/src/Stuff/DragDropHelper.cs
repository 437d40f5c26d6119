using System;
using System.Runtime.InteropServices;

namespace RaldaRix.Core.Stuff
{
	#region -- enum TwDragInitialize --------------------------------------------------

	/// <summary>How TwDragDropHelper gets the shell drag image.</summary>
	public enum TwDragInitialize
	{
		/// <summary>The shell takes a snapshot of the dragging control's window.</summary>
		Window = 0,
		/// <summary>The image of TwDragDropArgs.DragImage is used.</summary>
		Bitmap = 1
	} // enum TwDragInitialize

	#endregion

	#region -- class DragDropHelper ---------------------------------------------------

	/// <summary>
	/// The shell's drag-image helper (CLSID_DragDropHelper). One object implements
	/// IDragSourceHelper(2) and IDropTargetHelper, which TwDragDropHelper casts it to.
	/// </summary>
	[ComImport]
	[Guid("4657278A-411B-11D2-839A-00C04FD918D0")]
	[ClassInterface(ClassInterfaceType.None)]
	internal class DragDropHelper
	{
	} // class DragDropHelper

	#endregion
} // namespace RaldaRix.Core.Stuff
