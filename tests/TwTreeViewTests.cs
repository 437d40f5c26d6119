/*
 * Tests that a TwTreeView with AutoSelectOnDrag set ends with the drop target selected, by having
 * DropTree raise drag-enter and drop at a point just inside that node's bounds.
 */
using System.Drawing;
using System.Windows.Forms;
using RaldaRix.Core.Ctrls;
using Xunit;

namespace Tests
{
	public class TwTreeViewTests
	{
		private class DropTree : TwTreeView
		{
			public void Drop(TreeNode target)
			{
				// DragEventArgs carries screen coordinates, so the point 2 pixels inside the
				// target's client bounds is converted first.
				Point pt = PointToScreen(new Point(target.Bounds.X + 2, target.Bounds.Y + 2));
				var e = new DragEventArgs(new DataObject("x"), 0, pt.X, pt.Y, DragDropEffects.Move, DragDropEffects.Move);
				OnDragEnter(e);
				OnDragDrop(e);
			}
		}

		[Fact]
		public void AutoSelectOnDragKeepsTheDropTargetSelected()
		{
			using (var form = new Form())
			{
				var tree = new DropTree { Dock = DockStyle.Fill, AutoSelectOnDrag = true };
				form.Controls.Add(tree);
				TreeNode a = tree.Nodes.Add("A");
				TreeNode b = tree.Nodes.Add("B");
				// Showing the form creates the control's handle, which node Bounds and
				// PointToScreen need to give real positions.
				form.Show();
				tree.SelectedNode = a;

				tree.Drop(b);
				Assert.Same(b, tree.SelectedNode);
			}
		}
	}
}
