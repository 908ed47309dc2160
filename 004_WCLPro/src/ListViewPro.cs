using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace WCLPro
{
	/// <summary>
	/// A list view that hosts controls in its cells (AddControl; a click on one maps back to its
	/// row through GetClickedItem) and draws images in sub-items (AllowSubItemImages,
	/// SetSubitemImage, from SmallImageList). Removing rows keeps the controls on their rows.
	/// </summary>
	public class ListViewPro : System.Windows.Forms.ListView
	{
		private class EmbeddedControl
		{
			public Control m_control;
			public int m_iColumn;
			public int m_iRow;
			public bool m_bAfterImage;
		}

		private ArrayList m_arrControls = new ArrayList();
		private Hashtable m_hashImages = new Hashtable();
		private bool m_bPositioning = false;

		public ListViewPro()
		{
			this.Invalidated += new InvalidateEventHandler(ListViewPro_Invalidated);
		}

		/// <summary>
		/// Puts the control into the cell; bAfterImage leaves room for the sub-item's image.
		/// </summary>
		public void AddControl(Control control, int iColumn, int iRow)
		{
			AddControl(control, iColumn, iRow, false);
		}

		public void AddControl(Control control, int iColumn, int iRow, bool bAfterImage)
		{
			EmbeddedControl ec = new EmbeddedControl();
			ec.m_control = control;
			ec.m_iColumn = iColumn;
			ec.m_iRow = iRow;
			ec.m_bAfterImage = bAfterImage;
			m_arrControls.Add(ec);
			this.Controls.Add(control);
			PositionControls();
		}

		public Control GetEmbeddedControl(int iColumn, int iRow)
		{
			foreach (EmbeddedControl ec in m_arrControls)
				if (ec.m_iColumn == iColumn && ec.m_iRow == iRow)
					return ec.m_control;
			return null;
		}

		/// <summary>
		/// The row of the embedded control that raised an event.
		/// </summary>
		public bool GetClickedItem(object sender, out int iRow)
		{
			iRow = -1;
			foreach (EmbeddedControl ec in m_arrControls)
			{
				if (ec.m_control == sender)
				{
					iRow = ec.m_iRow;
					return true;
				}
			}
			return false;
		}

		public void RemoveItem(int iRow)
		{
			RemoveItem(iRow, 1);
		}

		/// <summary>
		/// Removes iCount rows from iRow on, with their controls; the rows below move up.
		/// </summary>
		public void RemoveItem(int iRow, int iCount)
		{
			BeginUpdate();
			for (int i = 0; i < iCount; i++)
				Items.RemoveAt(iRow);
			EndUpdate();
			for (int i = m_arrControls.Count - 1; i >= 0; i--)
			{
				EmbeddedControl ec = (EmbeddedControl)m_arrControls[i];
				if (ec.m_iRow >= iRow + iCount)
				{
					ec.m_iRow -= iCount;
				}
				else if (ec.m_iRow >= iRow)
				{
					m_arrControls.RemoveAt(i);
					Controls.Remove(ec.m_control);
					ec.m_control.Dispose();
				}
			}
			Hashtable hashImages = new Hashtable();
			foreach (DictionaryEntry entry in m_hashImages)
			{
				Point cell = (Point)entry.Key;
				if (cell.Y >= iRow + iCount)
					hashImages[new Point(cell.X, cell.Y - iCount)] = entry.Value;
				else if (cell.Y < iRow)
					hashImages[cell] = entry.Value;
			}
			m_hashImages = hashImages;
			PositionControls();
		}

		public void RemoveAll()
		{
			Items.Clear();
			foreach (EmbeddedControl ec in m_arrControls)
			{
				Controls.Remove(ec.m_control);
				ec.m_control.Dispose();
			}
			m_arrControls.Clear();
			m_hashImages.Clear();
		}

		/// <summary>
		/// Sub-items draw their own images from then on.
		/// </summary>
		public void AllowSubItemImages()
		{
			OwnerDraw = true;
		}

		public void SetSubitemImage(int iRow, int iColumn, int iImageIndex)
		{
			m_hashImages[new Point(iColumn, iRow)] = iImageIndex;
			Invalidate();
		}

		protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = true;
			base.OnDrawColumnHeader(e);
		}

		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			if (View != View.Details)
				e.DrawDefault = true;
			base.OnDrawItem(e);
		}

		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			e.DrawBackground();
			Rectangle rcText = e.Bounds;
			object oImage = m_hashImages[new Point(e.ColumnIndex, e.ItemIndex)];
			if (oImage != null && SmallImageList != null && (int)oImage >= 0 && (int)oImage < SmallImageList.Images.Count)
			{
				SmallImageList.Draw(e.Graphics, e.Bounds.Left + 1, e.Bounds.Top, (int)oImage);
				rcText = Rectangle.FromLTRB(rcText.Left + SmallImageList.ImageSize.Width + 2, rcText.Top, rcText.Right, rcText.Bottom);
			}
			TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, rcText, ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			base.OnDrawSubItem(e);
		}

		protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
		{
			base.OnColumnWidthChanged(e);
			PositionControls();
		}

		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize(e);
			PositionControls();
		}

		private void ListViewPro_Invalidated(object sender, InvalidateEventArgs e)
		{
			PositionControls();
		}

		/// <summary>
		/// Moves each control over its cell; controls of rows scrolled out of sight are hidden.
		/// </summary>
		private void PositionControls()
		{
			if (m_bPositioning || View != View.Details)
				return;
			m_bPositioning = true;
			int iImage = SmallImageList != null ? SmallImageList.ImageSize.Width + 2 : 18;
			foreach (EmbeddedControl ec in m_arrControls)
			{
				if (ec.m_iRow >= Items.Count || ec.m_iColumn >= Columns.Count)
				{
					ec.m_control.Visible = false;
					continue;
				}
				Rectangle rc = Items[ec.m_iRow].SubItems[ec.m_iColumn].Bounds;
				if (ec.m_iColumn == 0)
					rc.Width = Columns[0].Width;
				if (ec.m_bAfterImage)
					rc = Rectangle.FromLTRB(rc.Left + iImage, rc.Top, rc.Right, rc.Bottom);
				bool bVisible = rc.Bottom > 0 && rc.Top < ClientSize.Height;
				if (ec.m_control.Bounds != rc)
					ec.m_control.Bounds = rc;
				if (ec.m_control.Visible != bVisible)
					ec.m_control.Visible = bVisible;
			}
			m_bPositioning = false;
		}
	}
}
