/*
 * Gives the tree view drag-over feedback: the node under the cursor becomes the drag target, is
 * repainted across its whole row and, with AutoSelectOnDrag set, is selected for the time being.
 * Drag events pass through CheckDragTarget into SetDragTarget, which undoes the old target before
 * taking on the new one and stamps when the target changed. OnDragOver reads that stamp to expand
 * the target and to scroll after the cursor has held still on it. A drop or a leave clears the
 * target.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;


namespace RaldaRix.Core.Ctrls
{
	[ToolboxBitmap(typeof(TwTreeView), "Imgs.TreeView.bmp")]
	public class TwTreeView : TreeView
	{
		private bool lAutoSelectOnDrag = false;
		private int iDragTargetSet = -1;

		private TreeNode tnDragOldSelectedNode = null;
		private TreeNode tnDragTarget = null;

    /// <summary>
    /// With lTextOnly false the rectangle is widened from the left edge across the client width, so
    /// the whole row is repainted. A node that is not visible is skipped.
    /// </summary>
    public void InvalidateNode(TreeNode tn, Boolean lTextOnly)
    {
      if (!tn.IsVisible)
      {
        return;
      }
      Rectangle bounds = tn.Bounds;
      if (!lTextOnly)
      {
        bounds.X = 0;
        bounds.Width = ClientSize.Width;
      }
      this.Invalidate(bounds);
    }

		#region -- Node Operations --------------------------------------------------------

		private void SetDragTarget(TreeNode tnNewDragTarget)
		{
			// An early return on the same node keeps iDragTargetSet at the moment the cursor first
			// reached this target, so hover timing does not restart on every drag-over.
			if(tnNewDragTarget==tnDragTarget) return;

			if(tnDragTarget!=null)
			{
				// Selection restoren
				if(lAutoSelectOnDrag)
				{
					SelectedNode=tnDragOldSelectedNode;
					tnDragOldSelectedNode=null;
				}

        InvalidateNode(tnDragTarget, false);
			}

			tnDragTarget=tnNewDragTarget;
			iDragTargetSet=Environment.TickCount;

			if(tnDragTarget!=null)
			{
				// Auto Selection setzen
				if(lAutoSelectOnDrag)
				{
					tnDragOldSelectedNode=SelectedNode;
					SelectedNode=tnDragTarget;
				}

        InvalidateNode(tnDragTarget, false);
			}
		} // proc SetDragTarget

		private void CheckDragTarget(DragEventArgs drgevent)
		{
			SetDragTarget(GetNodeAt(PointToClient(new Point(drgevent.X,drgevent.Y))));
		} // proc CheckDragTarget

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			CheckDragTarget(drgevent);
			base.OnDragEnter (drgevent);
		} // event OnDragEnter

    private void EnsureVisible(TreeNode tn)
    {
      if (tn != null)
      {
        tn.EnsureVisible();
      }
    }

		protected override void OnDragOver(DragEventArgs drgevent)
		{
			CheckDragTarget(drgevent);

			if(tnDragTarget!=null)
			{
				// Milliseconds since the target last changed; e.g. hovering more than 1000 ms over
				// a collapsed node with children expands it.
				if(Math.Abs(iDragTargetSet-Environment.TickCount)>1000 && tnDragTarget.Nodes.Count>0 && !tnDragTarget.IsExpanded)
					tnDragTarget.Expand();
				
				// After 300 ms on the top or bottom row, revealing the neighbouring node scrolls
				// by one row. At either end of the tree the neighbour is null and EnsureVisible
				// ignores it.
				if(Math.Abs(iDragTargetSet-Environment.TickCount)>300)
				{
					if(tnDragTarget==FirstVisibleNode)
						EnsureVisible(tnDragTarget.PrevVisibleNode);
					else if(tnDragTarget==LastVisibleNode)
						EnsureVisible(tnDragTarget.NextVisibleNode);
				}
			}

			base.OnDragOver (drgevent);
		} // event OnDragOver

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop (drgevent);
			// Saving the current selection here makes the restore in SetDragTarget keep what is
			// selected after the drop rather than the selection from before the drag.
			if(lAutoSelectOnDrag) tnDragOldSelectedNode=SelectedNode;
			SetDragTarget(null);
		} // event OnDragDrop

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave (e);
			SetDragTarget(null);
		} // event OnDragLeave

		#endregion

		#region -- Properties -------------------------------------------------------------

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeNode FirstVisibleNode { get { return TopNode; } }
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TreeNode LastVisibleNode
		{ 
			get 
			{
				if(TopNode==null) return null;

				// Takes VisibleCount steps from TopNode, reaching the partly shown row below the
				// last full one; e.g. VisibleCount 3 yields the fourth node, or the last node if
				// the tree ends sooner.
				int n=VisibleCount; // Anzahl an sichtbaren Knoten+1 muss angezeigt werden
				TreeNode tn=TopNode;

				while(tn.NextVisibleNode!=null && n-->0)
					tn=tn.NextVisibleNode;

				return tn;
			}
		} // prop LastVisibleNode

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public TreeNode DragTarget { get { return tnDragTarget; } }

    [DefaultValue(false),Description("Selektiert den Knoten, während der Drag\'n\'Drop operation."),Category("Verhalten"),
	Browsable(true)]
		public bool AutoSelectOnDrag
		{
			get { return lAutoSelectOnDrag; }
			set { lAutoSelectOnDrag=value; }
		}

		#endregion
	} // class TwTreeView
} // ns RaldaRix.Core.Ctrls
