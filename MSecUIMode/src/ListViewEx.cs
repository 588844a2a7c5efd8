using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace MSecUIMode
{
	/// <summary>
	/// A ListView that holds a control in a cell, such as the Allow and Deny checkboxes of the
	/// users lists. Each control is kept over its cell when the list scrolls, resizes or its
	/// rows move; a control whose Tag holds its row index gets the new index when the row moves.
	/// </summary>
	public class ListViewEx : ListView
	{
		private const int WM_PAINT = 0x000F;

		/// <summary>
		/// The embedded controls: each entry holds the control, its column and its row.
		/// </summary>
		private ArrayList _embeddedControls = new ArrayList();

		private class EmbeddedControl
		{
			public Control Control;
			public int Column;
			public int Row;
		}

		public void AddEmbeddedControl(Control c, int col, int row)
		{
			EmbeddedControl ec = new EmbeddedControl();
			ec.Control = c;
			ec.Column = col;
			ec.Row = row;
			_embeddedControls.Add(ec);
			this.Controls.Add(c);
			c.BringToFront();
			PlaceEmbeddedControls();
		}

		public void RemoveEmbeddedControl(Control c)
		{
			foreach(EmbeddedControl ec in _embeddedControls)
			{
				if(ec.Control == c)
				{
					this.Controls.Remove(c);
					_embeddedControls.Remove(ec);
					return;
				}
			}
		}

		public Control GetEmbeddedControl(int col, int row)
		{
			foreach(EmbeddedControl ec in _embeddedControls)
			{
				if(ec.Row == row && ec.Column == col)
					return ec.Control;
			}
			return null;
		}

		/// <summary>
		/// After the row at index was removed, the rows below it move up one.
		/// </summary>
		public void MoveLowerEmbeddedControlsUp(int index)
		{
			foreach(EmbeddedControl ec in _embeddedControls)
			{
				if(ec.Row > index)
					SetRow(ec, ec.Row - 1);
			}
			PlaceEmbeddedControls();
		}

		/// <summary>
		/// After the row at index moved up one, its controls and those of the row above swap.
		/// </summary>
		public void MoveEmbeddedControlsUp(int index)
		{
			SwapRows(index, index - 1);
		}

		/// <summary>
		/// After the row at index moved down one, its controls and those of the row below swap.
		/// </summary>
		public void MoveEmbeddedControlsDown(int index)
		{
			SwapRows(index, index + 1);
		}

		private void SwapRows(int a, int b)
		{
			foreach(EmbeddedControl ec in _embeddedControls)
			{
				if(ec.Row == a)
					SetRow(ec, b);
				else if(ec.Row == b)
					SetRow(ec, a);
			}
			PlaceEmbeddedControls();
		}

		private void SetRow(EmbeddedControl ec, int row)
		{
			ec.Row = row;
			if(ec.Control.Tag is int)
				ec.Control.Tag = row;
		}

		/// <summary>
		/// Puts each control over its cell, and hides those whose rows are out of view.
		/// </summary>
		private void PlaceEmbeddedControls()
		{
			if(this.View != View.Details || this.IsDisposed || !this.IsHandleCreated)
				return;
			foreach(EmbeddedControl ec in _embeddedControls)
			{
				if(ec.Row >= this.Items.Count || ec.Column >= this.Columns.Count)
				{
					ec.Control.Visible = false;
					continue;
				}
				Rectangle row = this.Items[ec.Row].Bounds;
				int left = row.Left;
				for(int i = 0; i < ec.Column; i++)
					left += this.Columns[i].Width;
				Rectangle cell = new Rectangle(left, row.Top, this.Columns[ec.Column].Width, row.Height);
				int headerBottom = this.Items.Count > 0 && this.TopItem != null ? this.TopItem.Bounds.Top : 0;
				ec.Control.Bounds = cell;
				ec.Control.Visible = cell.Top >= headerBottom && cell.Bottom <= this.ClientRectangle.Bottom;
			}
		}

		protected override void WndProc(ref Message m)
		{
			if(m.Msg == WM_PAINT)
				PlaceEmbeddedControls();
			base.WndProc(ref m);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Under Mono the list scrolls without painting itself, so the controls are put back
			// over their cells whenever the application has handled its messages.
			Application.Idle += new EventHandler(placeEmbeddedControls);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			Application.Idle -= new EventHandler(placeEmbeddedControls);
			base.OnHandleDestroyed(e);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			PlaceEmbeddedControls();
		}

		protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
		{
			base.OnColumnWidthChanged(e);
			PlaceEmbeddedControls();
		}

		private void placeEmbeddedControls(object sender, EventArgs e)
		{
			PlaceEmbeddedControls();
		}
	}
}
