/*
 * Extension methods for WinForms DataGridView grids. The painting methods run from a grid's
 * CellPainting handler for each cell: most check the column name, fill the cell, draw only its
 * bottom and right grid lines, and add a box, marker, image, arrow or text before setting
 * e.Handled. The header painters add gradients and multi-level group bands taken from
 * EpH_DGV_MultiHeaderList. The mark helpers find the DataTable and DataView behind the grid and
 * write a boolean column inside EpH_DGV_PreserveGridState with binding events held back. The
 * mapping helpers copy marked rows into a table chosen by EpH_zzTabele and log into an
 * EpH_TableColumnMappingResult.
 */
using System;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Europos.Windows.Controls;
using BibliotekaKlasa.Properties;
using System.Collections.Generic;

namespace BibliotekaKlasa
{
	/// <summary>
	/// Static holder for every extension here plus the nested broker, event-args class and
	/// delegates; nothing in it keeps per-grid state, so each call works only from the grid and
	/// event arguments it receives.
	/// </summary>
	public static class EpH_DatagridViewExtensions
	{
		// CheckBox column Mouse up event
		public static void EpH_CheckBoxColumnMouseUp(this DataGridView dgv,
		                                             DataGridViewCellMouseEventArgs e,
		                                             string dataGridViewColumnName)
		{
			// rukuje se samo sa jednim podatkom, pa odatle pretpostavka da u source-u ima barem jedan red
			try {
				// The guard casts DataSource straight to DataView, so a grid bound to a DataTable,
				// BindingSource or any other source throws an InvalidCastException here; the catch
				// turns that into a silent return, meaning the toggle only ever runs for grids
				// whose DataSource is a DataView.
				if (dgv.DataSource == null) return;
				if (((DataView)dgv.DataSource).Table == null) return;
				if (!(((DataView)dgv.DataSource).Table.Rows.Count > 0)) return;
			}catch {
				return;
			}

			// RowIndex is -1 for a click on the column header, so header clicks never toggle
			// anything.
			if (e.RowIndex >= 0) // odbacuje col header
			{
				// The column is matched by its grid Name, while the value is later written through
				// its DataPropertyName, so the caller passes the grid column name here, not the
				// data column name.
				if (dgv.Columns[e.ColumnIndex].Name == dataGridViewColumnName) {
					// get current value
					bool checkValue = dgv.Rows[e.RowIndex].Cells[dataGridViewColumnName].Value.AspToBoolean();

					// Cursor.Position is in screen coordinates; PointToClient turns it into the
					// grid's client coordinates, the same space GetCellDisplayRectangle returns,
					// so the two can be compared.
					Point p = dgv.PointToClient(Cursor.Position);
					// box coordinates
					Rectangle rCurrentCell = dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
					int height = rCurrentCell.Height;
					int boxSize = 10;
					int width = rCurrentCell.Width;
					// The hit box is a square as tall as the cell, starting at the cell top and
					// one pixel left of the centred 10-pixel box: for a cell at X 100, width 60,
					// height 22 it is (124, Y, 21, 21), a little larger than the drawn box so
					// clicks near its edge still count.
					Rectangle R = new Rectangle(rCurrentCell.X + (width - boxSize) / 2 - 1,
					                            rCurrentCell.Y,
					                            rCurrentCell.Height - 1,
					                            rCurrentCell.Height - 1);
					if (R.Contains(p)) {
                        // The new value goes into the DataView row with the same index as the grid
                        // row, which holds only while the grid shows the view's rows in view
                        // order. AcceptChanges right after marks the row unchanged, so the flip
                        // does not show up as a pending modification in the row's RowState.
                        string dataPropertyName = dgv.Rows[e.RowIndex].Cells[dataGridViewColumnName].OwningColumn.DataPropertyName;
                        ((DataView)dgv.DataSource)[e.RowIndex][dataPropertyName] = !checkValue;
						((DataView)dgv.DataSource)[e.RowIndex].Row.AcceptChanges();
						// Forces only this cell to repaint, so a custom CellPainting handler
						// redraws the new check state at once.
						dgv.InvalidateCell(dgv.Rows[e.RowIndex].Cells[dataGridViewColumnName]);
					}

				}
			}
		}
		
		/// <summary>
		/// On a mouse press over a data cell, makes that cell current and selects its row; header
		/// and row-header presses (index -1) are ignored. Any exception from setting CurrentCell,
		/// for example when the grid cannot leave the cell being edited, is swallowed and the
		/// selection stays as it was.
		/// </summary>
		public static void EpH_CellMouseDown(this DataGridView dgv, DataGridViewCellMouseEventArgs e) {
			if (e.ColumnIndex >= 0 && e.RowIndex >= 0) {
				try {
					dgv.CurrentCell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
					dgv.Rows[e.RowIndex].Selected = true;
				} catch {
				}
			}
		}
		
		/// <summary>
		/// Paints a boolean column as a 10-pixel box with a dark-red check glyph when the formatted
		/// value is true. It reads dgv.CurrentRow.Index to pick the background, so the grid must
		/// have a current row when this runs.
		/// </summary>
		public static void EpH_CheckBoxCellPaintingCheckMark(this DataGridView dgv,
		                                                     DataGridViewCellPaintingEventArgs e,
		                                                     string columnName) {
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				// The row that holds the current cell is painted with the selection back colour
				// and every other row with the cell style's own back colour; the brush is built
				// before the column test, for every cell the handler sees.
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					// After the fill only the bottom and right edges get grid lines, one pixel
					// inside the cell; the top and left edges are left to the neighbouring cells'
					// right and bottom lines.
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// get current value
					bool currentValue = dgv.Rows[e.RowIndex].Cells[columnName].Value.AspToBoolean();

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					int width = e.CellBounds.Width;
					// The box is centred with integer division: a 60x22 cell at (X, Y) gives R =
					// (X+25, Y+6, 10, 10).
					Rectangle R = new Rectangle(e.CellBounds.X + (width - boxSize) / 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					// The check state comes from FormattedValue, the value the grid is about to
					// display, passed through AspToBoolean.
					bool checkValue = e.FormattedValue.AspToBoolean();
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);
					if (checkValue) {
						// The glyph rectangle is a square of cell height minus 1 from the cell
						// top, one pixel left of the box's left edge, so DrawMenuGlyph fits the
						// check mark over the box rather than inside it.
						Rectangle C = new Rectangle(e.CellBounds.X + (width - boxSize) / 2 - 1,
						                            e.CellBounds.Y,
						                            e.CellBounds.Height - 1,
						                            e.CellBounds.Height - 1);
						ControlPaint.DrawMenuGlyph(e.Graphics, C, MenuGlyph.Checkmark, System.Drawing.Color.DarkRed, System.Drawing.Color.Transparent);
					}

					// Setting Handled stops the grid from painting its own check box over this
					// drawing; cells of other columns fall through with Handled untouched.
					e.Handled = true;
				}
			}
		}
		
		/// <summary>
		/// Same layout as the check-mark painter, but a true value is shown as a solid square of
		/// checkBoxMarkerColor inside the box instead of a glyph.
		/// </summary>
		public static void EpH_CheckBoxCellPaintingColored(this DataGridView dgv,
		                                                   DataGridViewCellPaintingEventArgs e,
		                                                   string columnName, Color checkBoxMarkerColor) {
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// get current value
					bool currentValue = dgv.Rows[e.RowIndex].Cells[columnName].Value.AspToBoolean();

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					int width = e.CellBounds.Width;
					Rectangle R = new Rectangle(e.CellBounds.X + (width - boxSize) / 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					bool checkValue = e.FormattedValue.AspToBoolean();
					if (checkValue) {
						// The marker is inset 2 pixels and is 7 pixels wide (boxSize minus 3):
						// with R = (X+25, Y+6, 10, 10) the fill is (X+27, Y+8, 7, 7), leaving a
						// one-pixel gap before the border.
						Rectangle C = new Rectangle(e.CellBounds.X + (width - boxSize) / 2 + 2,
						                            e.CellBounds.Y + (height - boxSize) / 2 + 2,
						                            boxSize - 3, boxSize - 3);
						e.Graphics.FillRectangle(checkBoxMarkerColor.EpH_BrushFromColor(), C);
					}
					// The border is drawn after the fill so it always lies on top of the marker.
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);

					e.Handled = true;
				}
			}
		}
		
		/// <summary>
		/// Variant whose box grows with the row: the box side is the cell height minus offSet
		/// instead of a fixed 10 pixels.
		/// </summary>
		public static void EpH_CheckBoxCellPaintingColored(this DataGridView dgv,
		                                                   DataGridViewCellPaintingEventArgs e,
		                                                   string columnName, Color checkBoxMarkerColor, int offSet) {
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// get current value
					bool currentValue = dgv.Rows[e.RowIndex].Cells[columnName].Value.AspToBoolean();

					// box coordinates
					int height = e.CellBounds.Height;
					// With height 22 and offSet 8 the box is 14 pixels, placed at (X+(width-14)/2,
					// Y+4) with an 11-pixel marker; an offSet equal to or above the cell height
					// gives a box side of zero or less.
					int boxSize = height - offSet;
					int width = e.CellBounds.Width;
					Rectangle R = new Rectangle(e.CellBounds.X + (width - boxSize) / 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					bool checkValue = e.FormattedValue.AspToBoolean();
					if (checkValue) {
						Rectangle C = new Rectangle(e.CellBounds.X + (width - boxSize) / 2 + 2,
						                            e.CellBounds.Y + (height - boxSize) / 2 + 2,
						                            boxSize - 3, boxSize - 3);
						e.Graphics.FillRectangle(checkBoxMarkerColor.EpH_BrushFromColor(), C);
					}
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);

					e.Handled = true;
				}
			}
		}
		
		/// <summary>
		/// Like the check-mark painter, but a true value draws the supplied image over the box
		/// instead of a glyph.
		/// </summary>
		public static void EpH_CheckBoxCellPaintingImage(this DataGridView dgv,
		                                                 DataGridViewCellPaintingEventArgs e,
		                                                 string columnName, Image image) {
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// get current value
					bool currentValue = dgv.Rows[e.RowIndex].Cells[columnName].Value.AspToBoolean();

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					int width = e.CellBounds.Width;
					Rectangle R = new Rectangle(e.CellBounds.X + (width - boxSize) / 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					bool checkValue = e.FormattedValue.AspToBoolean();
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);
					if (checkValue) {
						// The image is stretched into a square of cell height minus 1, starting at
						// the cell top and 3 pixels left of the box, so it covers the 10-pixel
						// box.
						Rectangle C = new Rectangle(e.CellBounds.X + (width - boxSize) / 2 - 3,
						                            e.CellBounds.Y,
						                            e.CellBounds.Height - 1,
						                            e.CellBounds.Height - 1);
						e.Graphics.DrawImage(image, C);
					}

					e.Handled = true;
				}
			}
		}
		
		/// <summary>
		/// Moves the current cell to the next cell that is not read-only in the same row and
		/// returns a flag. The flag is false only when the current cell sat in the last displayed
		/// column, OnLastCellGetNextRow was set and the row was not the grid's last row; in every
		/// other case it is true. Nothing happens for a null grid or no current cell.
		/// </summary>
		public static bool EpH_SelectNextEditableCellNew(this DataGridView dgv, bool OnLastCellGetNextRow) {
			bool FirstEditableCellInRow = true;
			if (dgv != null) {
				if (dgv.CurrentCell != null) {
					try {
						
						var gwGetFirstGridViewCell = dgv.CurrentCell;
						var gwGetFirstRow = dgv.CurrentRow;
						
						int gwColIndex = dgv.CurrentCell.ColumnIndex;
						int gwRowIndex = dgv.CurrentCell.RowIndex;
						
						DataGridViewCell cell = null;
						
						// GetLastColumn(Displayed, None) gives the displayed column with the
						// highest DisplayIndex; its Index is compared with the current column
						// index to find out whether the cursor sits at the right edge.
						if (gwGetFirstGridViewCell.ColumnIndex ==
						    dgv.Columns.GetLastColumn(DataGridViewElementStates.Displayed,
						                              DataGridViewElementStates.None).Index) {
							if (OnLastCellGetNextRow) {
								// Both branches take the current cell's own row index, so when the
								// flag is set the cell moves back to the first displayed column of
								// the same row, not to another row.
								if (gwGetFirstGridViewCell.RowIndex == dgv.RowCount - 1) // poslednji red
								{
									gwRowIndex = gwGetFirstGridViewCell.RowIndex;
								} else // prelazis u naredni red
								 {
									gwRowIndex = gwGetFirstGridViewCell.RowIndex;
									gwColIndex = dgv.Columns.GetFirstColumn(DataGridViewElementStates.Displayed).Index;
									dgv.CurrentCell = dgv.Rows[gwRowIndex].Cells[gwColIndex];
									FirstEditableCellInRow = false;
								}
							} else {
								gwRowIndex = gwGetFirstGridViewCell.RowIndex;
								gwColIndex = dgv.Columns.GetFirstColumn(DataGridViewElementStates.Displayed).Index;
								dgv.CurrentCell = dgv.Rows[gwRowIndex].Cells[gwColIndex];
							}
							// Cells enumerate in column Index order and every cell of CurrentRow
							// has the same RowIndex, so this picks the first cell in the row that
							// is not read-only; First throws when there is none and the outer
							// catch ends the method.
							cell =
								dgv.CurrentRow.Cells.OfType<DataGridViewCell>()
								.Where(p => p.RowIndex == dgv.CurrentCell.RowIndex && p.ReadOnly == false).First();
						} // kraj if za poslednju kolonu
						else {
							// Takes the first writable cell whose Index is greater than the
							// current one; the order follows column Index, not DisplayIndex, so
							// reordered columns are walked in their original order.
							cell =
								dgv.CurrentRow.Cells.OfType<DataGridViewCell>()
								.Where(p => p.ColumnIndex > dgv.CurrentCell.ColumnIndex && p.ReadOnly == false).First();
						}
						
						// Any exception above, including no match from First or an assignment the
						// grid refuses, is swallowed; the cell then stays wherever the last
						// successful assignment left it.
						if (cell != null) {
							dgv.CurrentCell = cell;
						} else {
							dgv.CurrentCell = dgv.Rows[dgv.CurrentCell.RowIndex].Cells[dgv.Columns.GetFirstColumn(DataGridViewElementStates.Displayed).Index];
						}
					} catch {
					}
				}
			}
			// The return value reports whether the move stayed in the row it started in as
			// described above.
			return FirstEditableCellInRow;
		}
	    /// <summary>
	    /// Same walk as EpH_SelectNextEditableCellNew, but each lookup has its own try, so a row
	    /// without a further writable cell leaves cell null and reaches the fallback below instead
	    /// of ending the method.
	    /// </summary>
	    public static bool EpH_SelectNextEditableCellCustom(this DataGridView dgv, bool OnLastCellGetNextRow, int LastEditableCellIndex, string FirstEditableCellName) {
	        bool FirstEditableCellInRow = true;
	        if (dgv != null) {
	            if (dgv.CurrentCell != null) {
	                try {
	                    var gwGetFirstGridViewCell = dgv.CurrentCell;
	                    var gwGetFirstRow = dgv.CurrentRow;

	                    int gwColIndex = dgv.CurrentCell.ColumnIndex;
	                    int gwRowIndex = dgv.CurrentCell.RowIndex;

	                    DataGridViewCell cell = null;

	                    if (gwGetFirstGridViewCell.ColumnIndex ==
	                        dgv.Columns.GetLastColumn(DataGridViewElementStates.Displayed,
	                            DataGridViewElementStates.None).Index) {
	                        if (OnLastCellGetNextRow) {
	                            if (gwGetFirstGridViewCell.RowIndex == dgv.RowCount - 1) // poslednji red
	                            {
	                                gwRowIndex = gwGetFirstGridViewCell.RowIndex;
	                            } else // prelazis u naredni red
	                            {
	                                gwRowIndex = gwGetFirstGridViewCell.RowIndex;
	                                gwColIndex = dgv.Columns.GetFirstColumn(DataGridViewElementStates.Displayed).Index;
	                                dgv.CurrentCell = dgv.Rows[gwRowIndex].Cells[gwColIndex];
	                                FirstEditableCellInRow = false;
	                            }
	                        } else {
	                            gwRowIndex = gwGetFirstGridViewCell.RowIndex;
	                            gwColIndex = dgv.Columns.GetFirstColumn(DataGridViewElementStates.Displayed).Index;
	                            dgv.CurrentCell = dgv.Rows[gwRowIndex].Cells[gwColIndex];

	                        }
                            // A row with no writable cell makes First throw; the catch keeps cell
                            // null so the fallback decides where the cursor goes.
                            try
                            {
                                cell =
                                    dgv.CurrentRow.Cells.OfType<DataGridViewCell>()
                                        .Where(p => p.RowIndex == dgv.CurrentCell.RowIndex && p.ReadOnly == false).First();
                            }
                            catch
                            {
                            }
                            
	                    } // kraj if za poslednju kolonu
	                    else {
                            try
                            {
                                cell =
                                    dgv.CurrentRow.Cells.OfType<DataGridViewCell>()
                                        .Where(p => p.ColumnIndex > dgv.CurrentCell.ColumnIndex && p.ReadOnly == false)
                                        .First();
                            }
                            catch
                            {
                            }

	                    }

	                    if (cell != null) {
	                        dgv.CurrentCell = cell;
	                    } else {
	                        // With no name given, the cursor goes to the first displayed column of
	                        // the current row.
	                        if (FirstEditableCellName.EpH_IsNullOrWhiteSpace()) {
	                            dgv.CurrentCell = dgv.Rows[dgv.CurrentCell.RowIndex].Cells[dgv.Columns.GetFirstColumn(DataGridViewElementStates.Displayed).Index];
	                        } else {
	                            // prebacuj se u prvu editabilnu ili u zadnju u zadnjem gridview redu
	                            if (dgv.CurrentCell.RowIndex == dgv.RowCount - 1) {
	                                // On the grid's last row the cursor moves to
	                                // LastEditableCellIndex in that row and the flag stays true;
	                                // on any other row it moves to the column named
	                                // FirstEditableCellName and the flag turns false.
	                                dgv.CurrentCell = dgv.Rows[dgv.CurrentCell.RowIndex].Cells[LastEditableCellIndex];
	                            } else {
	                                dgv.CurrentCell = dgv.Rows[dgv.CurrentCell.RowIndex].Cells[FirstEditableCellName];
	                                FirstEditableCellInRow = false;
	                            }
                                
	                        }


                        }
	                } catch {
	                }
	            }
	        }
	        return FirstEditableCellInRow;
	    }
		
		// TextBox column
		public static void EpH_CellPaintingImageTextBox(this DataGridView dgv, DataGridViewCellPaintingEventArgs e, string columnName, Image image) {
			// Draws the image in every cell of the named column regardless of its value; the
			// cell's own text is not painted, because Handled is set and PaintContent is never
			// called.
			if (e.RowIndex >= 0)
			{
				
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					int width = e.CellBounds.Width;
					Rectangle R = new Rectangle(e.CellBounds.X + (width - boxSize) / 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					// Same image square as the check-box image painter: cell height minus 1 from
					// the cell top, 3 pixels left of where a centred 10-pixel box would start.
					Rectangle C = new Rectangle(e.CellBounds.X + (width - boxSize) / 2 - 3,
					                            e.CellBounds.Y,
					                            e.CellBounds.Height - 1,
					                            e.CellBounds.Height - 1);
					e.Graphics.DrawImage(image, C);

					e.Handled = true;
				}
			}

		}
		
		/// <summary>
		/// Paints a text column with alternating shades of one colour and draws e.Value with the
		/// column's default alignment. There is no row-index guard and e.ColumnIndex indexes
		/// Columns directly, so row-header cells (column -1) must not be passed in; e.Value must be
		/// non-null for ToString.
		/// </summary>
		public static void EpH_CellPaintingTextBox(this DataGridView dgv, DataGridViewCellPaintingEventArgs e, string columnName, Color color) {
			// Even rows use ControlPaint.LightLight of the colour and odd rows ControlPaint.Light,
			// giving a striped column; in C# -1 % 2 is -1, so a header row would take the odd
			// shade.
			Color backColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(color) : ControlPaint.Light(color);
			SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
			                                           e.CellStyle.SelectionBackColor : backColor);
			if (dgv.Columns[e.ColumnIndex].Name == columnName) {
				// alignment
				TextFormatFlags flags = TextFormatFlags.Default;
				try { // text alignment
				// Only the three Middle alignments are mapped; any other alignment keeps
				// TextFormatFlags.Default, which draws left-aligned.
				switch (dgv.Columns[e.ColumnIndex].DefaultCellStyle.Alignment) {
						case DataGridViewContentAlignment.MiddleCenter:
							flags = TextFormatFlags.HorizontalCenter;
							break;
						case DataGridViewContentAlignment.MiddleLeft:
							flags = TextFormatFlags.Default;
							break;
						case DataGridViewContentAlignment.MiddleRight:
							flags = TextFormatFlags.Right;
							break;
					}
				} catch {
				}

				e.Graphics.FillRectangle(cellBackground, e.CellBounds);
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);


				// VerticalCenter is always added, so Top and Bottom alignments still render
				// centred vertically; WordBreak wraps long text and EndEllipsis marks text cut at
				// the cell's end.
				TextFormatFlags textFlags = TextFormatFlags.VerticalCenter | flags | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis;
				// The text colour is the Text entry of the shared colour table, not the cell
				// style's ForeColor.
				e.Graphics.EpH_DrawText(value: e.Value.ToString(),
				                        fontForText: e.CellStyle.Font,
				                        rectangle: e.CellBounds,
				                        foreColor: EpAplUtilities.ASP_COLORTABLE.Text,
				                        ewTF: textFlags);
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Like EpH_CellPaintingTextBox, but with caller-chosen back and fore colours, and numeric
		/// formats from the column's default style are applied to the text.
		/// </summary>
		public static void EpH_CellPaintingCustomColor(this DataGridView dgv,
		                                               DataGridViewCellPaintingEventArgs e,
		                                               string columnName,
		                                               Color backColor, Color foreColor) {
			Color cellBackColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(backColor) : ControlPaint.Light(backColor);
			SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : cellBackColor);
			if (dgv.Columns[e.ColumnIndex].Name == columnName) {
				// alignment
				TextFormatFlags flags = TextFormatFlags.Default;
				string format = "";
				try { // text alignment
				switch (dgv.Columns[e.ColumnIndex].DefaultCellStyle.Alignment) {
						case DataGridViewContentAlignment.MiddleCenter:
							flags = TextFormatFlags.HorizontalCenter;
							break;
						case DataGridViewContentAlignment.MiddleLeft:
							flags = TextFormatFlags.Default;
							break;
						case DataGridViewContentAlignment.MiddleRight:
							flags = TextFormatFlags.Right;
							break;
					}
					// The format string is read together with the alignment; if either read
					// throws, the format stays empty and the raw value text is used.
					format = dgv.Columns[e.ColumnIndex].DefaultCellStyle.Format;
				} catch {
				}

				// text
				string cellValue = e.Value.ToString();
				// Only formats starting with "#" or "N" are applied, after AspToDecimal: with "N2"
				// a value of 1234.5 becomes "1,234.50" under a culture using comma groups and a
				// point decimal; any other format, such as a date format, is ignored and
				// Value.ToString() is drawn.
				if (format.StartsWith("#") || format.StartsWith("N")) {
					decimal decimalCellValue = e.Value.AspToDecimal();
					cellValue = decimalCellValue.ToString(format);
				}
				// painting
				e.Graphics.FillRectangle(cellBackground, e.CellBounds);
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

				TextFormatFlags textFlags = TextFormatFlags.VerticalCenter | flags | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis;
				e.Graphics.EpH_DrawText(cellValue.ToString(), e.CellStyle.Font, e.CellBounds, foreColor, textFlags);
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Shaded like EpH_CellPaintingTextBox, but the grid paints the content itself through
		/// PaintContent, so formatting, the cell's fore colour and editing glyphs follow the grid's
		/// own rules.
		/// </summary>
		public static void EpH_CellPaintingTextBoxPaintContent(this DataGridView dgv, DataGridViewCellPaintingEventArgs e, string columnName, Color color) {
			Color backColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(color) : ControlPaint.Light(color);
			SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
			                                           e.CellStyle.SelectionBackColor : backColor);
			if (dgv.Columns[e.ColumnIndex].Name == columnName) {
				e.Graphics.FillRectangle(cellBackground, e.CellBounds);
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
				// The column's default alignment is copied into this paint's cell style before
				// PaintContent, so the content is placed as the column asks even if the cell style
				// differs.
				e.CellStyle.Alignment = dgv.Columns[e.ColumnIndex].DefaultCellStyle.Alignment;
				e.PaintContent(e.ClipBounds);
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Draws a caller-supplied string in the named column instead of the cell's value, using
		/// the cell style's back colour and the column's Middle alignment rules.
		/// </summary>
		public static void EpH_CellPaintingCustomizedValueTextBox(this DataGridView dgv,
		                                                          DataGridViewCellPaintingEventArgs e,
		                                                          string columnName,
		                                                          string value) {
			// Unlike most painters here it has no RowIndex guard, so header cells in the named
			// column are painted the same way.
			SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : e.CellStyle.BackColor);
			if (dgv.Columns[e.ColumnIndex].Name == columnName) {
				// alignment
				TextFormatFlags flags = TextFormatFlags.Default;
				try { // text alignment
				switch (dgv.Columns[e.ColumnIndex].DefaultCellStyle.Alignment) {
						case DataGridViewContentAlignment.MiddleCenter:
							flags = TextFormatFlags.HorizontalCenter;
							break;
						case DataGridViewContentAlignment.MiddleLeft:
							flags = TextFormatFlags.Default;
							break;
						case DataGridViewContentAlignment.MiddleRight:
							flags = TextFormatFlags.Right;
							break;
					}
				} catch {
				}

				e.Graphics.FillRectangle(cellBackground, e.CellBounds);
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

				TextFormatFlags textFlags = TextFormatFlags.VerticalCenter | flags | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis;
				e.Graphics.EpH_DrawText(value.ToString(), e.CellStyle.Font, e.CellBounds, EpAplUtilities.ASP_COLORTABLE.Text, textFlags);
				e.Handled = true;
			}
		}
		// TextBoxCell Custom Paint with colored marker
		public static void EpH_TextBoxCellPaintingColoredValueDependencies(this DataGridView dgv,
		                                                                   DataGridViewCellPaintingEventArgs e,
		                                                                   string columnName, Color markerColor) {
			// Shows an integer value as a marker: a 10-pixel centred box, filled with markerColor
			// only when AspToInt32 of the formatted value is above zero; zero and negative values
			// leave the box empty.
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					int width = e.CellBounds.Width;
					Rectangle R = new Rectangle(e.CellBounds.X + (width - boxSize) / 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					// The number comes from FormattedValue, so the column's display format decides
					// what AspToInt32 receives.
					int markValue = e.FormattedValue.AspToInt32();
					if (markValue > 0) {
						Rectangle C = new Rectangle(e.CellBounds.X + (width - boxSize) / 2 + 2,
						                            e.CellBounds.Y + (height - boxSize) / 2 + 2,
						                            boxSize - 3, boxSize - 3);
						e.Graphics.FillRectangle(markerColor.EpH_BrushFromColor(), C);
					}
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);
					
					e.Handled = true;
				}
			}
		}
		
		/// <summary>
		/// Draws a small downward arrow centred in bounds, filled with one colour-table entry and
		/// outlined with another; the pen and brush are disposed after drawing.
		/// </summary>
		public static void EpH_ComboBoxCellDrawTriangle(this System.Drawing.Graphics g, Rectangle bounds) {
			float X = 0f;
			float Y = 0f;
			PointF[] arrowShape = new PointF[] { };
			PointF[] arrowLineShape = new PointF[] { };
			// A zero height or width leaves that coordinate at 0 rather than at the rectangle's
			// position. Integer division is used: bounds (100, 10, 20, 20) give centre (110, 20).
			if (bounds.Height != 0) Y = bounds.Y + bounds.Height / 2;
			if (bounds.Width != 0) X = bounds.X + bounds.Width / 2;
			using (Pen p = new Pen(EpAplUtilities.ASP_COLORTABLE.BorderInner)) {
				using (var b = new SolidBrush(EpAplUtilities.ASP_COLORTABLE.GroupExpandedColor2)) {
					// With centre (110, 20) the filled triangle is (106, 18), (110, 23), (114,
					// 18), and the outline runs one pixel outside it at (105, 17), (110, 24),
					// (115, 17).
					arrowShape = new PointF[] { new PointF(X - 4f, Y - 2f), new PointF(X, Y + 3f), new PointF(X + 4f, Y - 2f) };
					arrowLineShape = new PointF[] { new PointF(X - 5f, Y - 3f), new PointF(X, Y + 4f), new PointF(X + 5f, Y - 3f) };
					g.FillPolygon(b, arrowShape);
					g.DrawPolygon(p, arrowLineShape);
				}
			}
		}

		// TextBoxCell custom paint with color mark on left side of text box
		public static void EpH_TextBoxCellPaintingWithColorMark(this DataGridView dgv,
		                                                        DataGridViewCellPaintingEventArgs e,
		                                                        string columnName, Color markerColor) {
			// Draws a coloured marker box at the left edge of a text cell and the formatted value
			// to its right; the marker is always filled, whatever the value.
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);

					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					// The box sits 2 pixels from the cell's left edge and is centred vertically:
					// height 22 gives (X+2, Y+6, 10, 10), with the 7-pixel fill at (X+4, Y+8).
					Rectangle R = new Rectangle(e.CellBounds.X + 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					Rectangle C = new Rectangle(e.CellBounds.X + 2 + 2,
					                            e.CellBounds.Y + (height - boxSize) / 2 + 2,
					                            boxSize - 3, boxSize - 3);
					e.Graphics.FillRectangle(markerColor.EpH_BrushFromColor(), C);
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);
					// tekst boks

					Rectangle tekstRectangle = new Rectangle(e.CellBounds.X + boxSize + 3,
					                                         e.CellBounds.Y,
					                                         e.CellBounds.Width - (boxSize + 2),
					                                         e.CellBounds.Height);
					// The text area starts 13 pixels right of the cell edge and is 12 pixels
					// narrower than the cell: a 100-pixel cell gives (X+13, Y, 88, height). The
					// text is centred vertically and cut with an ellipsis.
					e.Graphics.EpH_DrawText(e.FormattedValue.ToString(), e.CellStyle.Font,
					                        tekstRectangle, EpAplUtilities.ASP_COLORTABLE.Text,
					                        TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Overload that draws a caller-supplied text next to the marker instead of the cell's
		/// formatted value.
		/// </summary>
		public static void EpH_TextBoxCellPaintingWithColorMark(this DataGridView dgv,
		                                                        DataGridViewCellPaintingEventArgs e,
		                                                        string columnName, Color markerColor, string text) {
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);

					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					Rectangle R = new Rectangle(e.CellBounds.X + 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					Rectangle C = new Rectangle(e.CellBounds.X + 2 + 2,
					                            e.CellBounds.Y + (height - boxSize) / 2 + 2,
					                            boxSize - 3, boxSize - 3);
					e.Graphics.FillRectangle(markerColor.EpH_BrushFromColor(), C);
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);
					// tekst boks

					Rectangle tekstRectangle = new Rectangle(e.CellBounds.X + boxSize + 3,
					                                         e.CellBounds.Y,
					                                         e.CellBounds.Width - (boxSize + 2),
					                                         e.CellBounds.Height);
					e.Graphics.EpH_DrawText(text.ToString(), e.CellStyle.Font,
					                        tekstRectangle, EpAplUtilities.ASP_COLORTABLE.Text,
					                        TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
					e.Handled = true;
				}
			}
		}
		
		/// <summary>
		/// Draws a centred 10-pixel box in every cell of the column and stretches the image over it
		/// when AspToInt32 of the formatted value is not zero, so negative values show the image
		/// too.
		/// </summary>
		public static void EpH_TextBoxCellPaintingImageStatusValueDependencies(this DataGridView dgv,
		                                                          DataGridViewCellPaintingEventArgs e,
		                                                          string columnName, Image image) {
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					int width = e.CellBounds.Width;
					Rectangle R = new Rectangle(e.CellBounds.X + (width - boxSize) / 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);

					// koordinate za sliku
					int markValue = e.FormattedValue.AspToInt32();
					// The image square matches the other image painters: cell height minus 1, from
					// the cell top, starting 3 pixels left of the box.
					if (markValue != 0) {
						Rectangle C = new Rectangle(e.CellBounds.X + (width - boxSize) / 2 - 3,
						                            e.CellBounds.Y,
						                            e.CellBounds.Height - 1,
						                            e.CellBounds.Height - 1);
						e.Graphics.DrawImage(image, C);
					}


					e.Handled = true;
				}
			}
		}
		
		// TextBoxCell Custom Paint with color marker
		public static void EpH_TextBoxCellPaintingStatusWithColorMark(this DataGridView dgv,
		                                                              DataGridViewCellPaintingEventArgs e,
		                                                              string columnName, Color markerColor) {
			// Centred status box whose fill colour is chosen by the caller per cell; passing
			// Color.Empty leaves the box unfilled.
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					int width = e.CellBounds.Width;
					Rectangle R = new Rectangle(e.CellBounds.X + (width - boxSize) / 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					Rectangle C = new Rectangle(e.CellBounds.X + (width - boxSize) / 2 + 2,
					                            e.CellBounds.Y + (height - boxSize) / 2 + 2,
					                            boxSize - 3, boxSize - 3);
					// Color equality compares the value, the known-colour state and the name, so
					// only Color.Empty itself skips the fill; a transparent colour built with
					// FromArgb still gets drawn.
					if (markerColor != Color.Empty)
						e.Graphics.FillRectangle(markerColor.EpH_BrushFromColor(), C);
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);

					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Paints any cell handed to it, without a column filter, and marks cells whose text is
		/// wider than their column with a triangle in the top-left corner plus a tooltip.
		/// Everything runs in one try; an exception before Handled is set leaves the grid to paint
		/// the cell again.
		/// </summary>
		public static void EpH_CustomPaintCellToolTipMark(this DataGridView dgv, DataGridViewCellPaintingEventArgs e, Color toolTipMarkerColor) {
			try {
				var cell         = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
				Color backColor  = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				// The border rectangle is shifted one pixel up and left, so it overlaps the
				// neighbouring cells' lines instead of doubling them; PaintContent then draws the
				// grid's own content inside the same rectangle.
				var paintBounds = new Rectangle(e.CellBounds.X - 1, e.CellBounds.Y - 1, e.CellBounds.Width, e.CellBounds.Height);
				e.Graphics.FillRectangle(cellBackground, e.CellBounds);
				e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), paintBounds);
				e.PaintContent(paintBounds);
				
				// Null and DBNull values have no text to overflow, so the cell is finished without
				// a marker or tooltip.
				if (cell.Value == null || cell.Value == System.DBNull.Value) {
					e.Handled = true;
					return;
				}
				Font font                = cell.Style.Font ?? dgv.Font;
				// The text is measured in the cell's style font, or the grid font when the style
				// has none, and compared with the column width: text 130 pixels wide in a
				// 100-pixel column gets the marker.
				if (TextRenderer.MeasureText(cell.Value.ToString(), font).Width > cell.OwningColumn.Width)
				{
					// The tooltip text is fetched through EpH_GetTekstLekseme with a fixed key;
					// cells that fit keep whatever ToolTipText they had before.
					cell.ToolTipText     = EpCoreMethodes.EpH_GetTekstLekseme(19071);
					using (SolidBrush b = new SolidBrush(toolTipMarkerColor)) {
						Point[] ToolTipMarkerPoints =
							new[] { new Point(e.CellBounds.Left, e.CellBounds.Top + 7), new Point(e.CellBounds.Left, e.CellBounds.Top), new Point(e.CellBounds.Left + 7, e.CellBounds.Top) };
						e.Graphics.FillPolygon(b, ToolTipMarkerPoints);
					}
				}
				e.Handled = true;
				
			} catch { }			
		}
		
		/// <summary>
		/// Gives a whole column striped shades of one colour, leaving the content to the grid's
		/// PaintContent; there is no column test, so the caller decides which cells are passed in.
		/// </summary>
		public static void EpH_CustomPaintColumn(this DataGridView dgv,
		                                         DataGridViewCellPaintingEventArgs e, Color color) {
			try {
				// Even rows use LightLight and odd rows Light of the colour; the row holding the
				// current cell uses the selection back colour instead.
				Color backColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(color) : ControlPaint.Light(color);
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : backColor);
				var paintBounds = new Rectangle(e.CellBounds.X - 1, e.CellBounds.Y - 1, e.CellBounds.Width, e.CellBounds.Height);
				e.Graphics.FillRectangle(cellBackground, e.CellBounds);
				e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), paintBounds);
				e.PaintContent(paintBounds);
				e.Handled = true;

			}catch { }
			
		}
		
		/// <summary>
		/// Paints a column-header cell (row -1) with a three-colour gradient, grid lines, a sort
		/// arrow and centred header text, then sets Handled. For the top-left corner cell the
		/// column index is -1, the Columns lookup throws, and the catch leaves Handled false.
		/// </summary>
		public static void EpH_CustomPaintColumnHeader(this DataGridView dgv, DataGridViewCellPaintingEventArgs e) {
			try {
				if (e.RowIndex == -1) {
					if (dgv != null) {
						Color[] colLG = new Color[] { ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor1), ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor2), EpAplUtilities.ASP_COLORTABLE.Background };
						float[] colLGFactors = new float[] { 0f, 0.4f, 1f };
						// The paint rectangle takes the full ColumnHeadersHeight rather than the
						// cell height, so every header cell is filled to the same depth.
						Rectangle R = new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width, dgv.ColumnHeadersHeight);
						using (System.Drawing.Drawing2D.LinearGradientBrush b = EpH_GraphicsUtil.EpH_GetLGB(R, colLG, colLGFactors)) {
							int dicLeftMargin = 1;
							// The left line is drawn one pixel left of the cell, onto the previous
							// cell's edge; the first header at X 0 keeps its line inside the cell
							// so it stays visible.
							if (R.Left == 0) { dicLeftMargin = 0; }
							e.Graphics.FillRectangle(b, R);
							using (Pen p = dgv.GridColor.EpH_PenFromColor()) {
								// A grid with no border has no outer frame line, so the header
								// draws its own top line only in that case.
								if (dgv.BorderStyle == BorderStyle.None) {
									e.Graphics.DrawLine(p, new Point(R.Left, R.Top), new Point(R.Right, R.Top));
								}
								e.Graphics.DrawLine(p, new Point(R.Left, R.Bottom - 1), new Point(R.Right, R.Bottom - 1));
								e.Graphics.DrawLine(p, new Point(R.Left - dicLeftMargin, R.Top), new Point(R.Left - dicLeftMargin, R.Bottom - 1));

								var currentCellBounds = dgv.GetCellDisplayRectangle(e.ColumnIndex,e.RowIndex,true);
								
								// The visible part of this header is compared with the clip's
								// right edge: only a header whose visible right edge reaches
								// within one pixel of the clip edge draws its own right line;
								// others get theirs from the next header's left line.
								if(!(currentCellBounds.Right < (e.ClipBounds.Right - 1)))
								{
									e.Graphics.DrawLine(p, new Point(R.Right - 1, R.Top), new Point(R.Right - 1, R.Bottom - 1));
								}
								
								
								// The sort arrow is a 12x12 image 14 pixels from the right edge;
								// only Ascending and Descending draw one, None leaves the spot
								// empty.
								var sortingImage = new Rectangle(R.Right - 14, R.Top + 3, 12, 12);
								if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending) {
									e.Graphics.DrawImage(Resources.AspUpRed, sortingImage);
								} else if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Descending) {
									e.Graphics.DrawImage(Resources.AspDownRed, sortingImage);
								}
								// The header text is centred over the cell bounds in the grid's
								// default cell font and ForeColor; WordBreak lets long captions
								// wrap across the header's height.
								TextRenderer.DrawText(e.Graphics, dgv.Columns[e.ColumnIndex].HeaderText, dgv.DefaultCellStyle.Font, e.CellBounds, dgv.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
							}
						}
						e.Handled = true;
					}
				}
			}catch { }			
		}

		/// <summary>
		/// Same header painting as the default overload, but with caller colours and no right-edge
		/// line; the sort arrow sits one pixel higher.
		/// </summary>
		public static void EpH_CustomPaintColumnHeader(this DataGridView dgv, DataGridViewCellPaintingEventArgs e,Color[] colors) {
			try
			{
				if (e.RowIndex == -1)
				{
					if (dgv != null)
					{
						// A null array or one with fewer than three colours is replaced by the
						// default three, because the gradient uses exactly three stops at 0, 0.4
						// and 1.
						if (colors == null || colors.Count() < 3)
							colors = new Color[] { ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor1), ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor2), EpAplUtilities.ASP_COLORTABLE.Background };
						float[] colLGFactors = new float[] { 0f, 0.4f, 1f };
						Rectangle R = new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width, dgv.ColumnHeadersHeight);
						using (System.Drawing.Drawing2D.LinearGradientBrush b = EpH_GraphicsUtil.EpH_GetLGB(R, colors, colLGFactors))
						{
							int dicLeftMargin = 1;
							if (R.Left == 0) { dicLeftMargin = 0; }
							e.Graphics.FillRectangle(b, R);
							using (Pen p = dgv.GridColor.EpH_PenFromColor())
							{
								if (dgv.BorderStyle == BorderStyle.None)
								{
									e.Graphics.DrawLine(p, new Point(R.Left, R.Top), new Point(R.Right, R.Top));
								}
								e.Graphics.DrawLine(p, new Point(R.Left, R.Bottom - 1), new Point(R.Right, R.Bottom - 1));
								e.Graphics.DrawLine(p, new Point(R.Left - dicLeftMargin, R.Top), new Point(R.Left - dicLeftMargin, R.Bottom - 1));
								
								var sortingImage = new Rectangle(R.Right - 14, R.Top + 2, 12, 12);
								if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending)
								{
									e.Graphics.DrawImage(Resources.AspUpRed, sortingImage);
								}
								else if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Descending)
								{
									e.Graphics.DrawImage(Resources.AspDownRed, sortingImage);
								}

								TextRenderer.DrawText(e.Graphics, dgv.Columns[e.ColumnIndex].HeaderText, dgv.DefaultCellStyle.Font, e.CellBounds, dgv.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
							}
						}
						e.Handled = true;
					}
				}
			}catch { }
		}
		
		/// <summary>
		/// Paints one cell in a bold fixed font with a near-black fore colour, changing e.CellStyle
		/// for this paint; a new Font is created on each call. e.Value.ToString() needs a value,
		/// and any exception is swallowed.
		/// </summary>
		public static void EpH_CustomPaintCurrentCell(this DataGridView dgv, DataGridViewCellPaintingEventArgs e) {
			try {
				
				e.CellStyle.ForeColor = Color.FromArgb(19, 19, 19);
				e.CellStyle.Font = new Font("Arial Narrow", e.CellStyle.Font.Size, FontStyle.Bold);
				var backColor = e.CellStyle.BackColor;

				// Other cells of the current row take the selection back colour, while the current
				// cell itself keeps its normal back colour, so it stands out within the
				// highlighted row.
				if (dgv.CurrentCell.RowIndex == e.RowIndex && dgv.CurrentCell.ColumnIndex!= e.ColumnIndex)
				{
					backColor = e.CellStyle.SelectionBackColor;
				}
				SolidBrush paintBackgroundColor = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? backColor : backColor);
				
				var currentCellBounds = e.CellBounds;
				
				e.Graphics.FillRectangle(paintBackgroundColor, currentCellBounds);
				
				//draw top line
				if (e.RowIndex == 0 && !dgv.ColumnHeadersVisible)
				{
					// Row 0 draws its own top line only when column headers are hidden, because
					// otherwise the header's bottom line already borders it.
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.ClipBounds.Left, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Top);					
				}
				
				//bottom
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.ClipBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
				//right
				e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
				                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
				
				// The bottom line starts at the clip's left edge rather than the cell's, so it may
				// cover the whole painted strip to this cell's left; the text is wrapped and cut
				// with an ellipsis.
				e.Graphics.EpH_DrawText(e.Value.ToString(), e.CellStyle.Font, e.CellBounds, e.CellStyle.ForeColor,
				                        TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak
				                       );
				e.Handled = true;
			} catch { }
		}
		
		/// <summary>
		/// Like the colour overload, adds the rule for the right-edge line and draws the header
		/// text in the given fore colour; EpH_CustomPaintColumnMultiHeaderDark falls back to it.
		/// </summary>
		public static void EpH_CustomPaintColumnHeader(this DataGridView dgv, DataGridViewCellPaintingEventArgs e, Color[] colors, Color foreColor) {
			try {
				if (e.RowIndex == -1) {
					if (dgv != null) {
						if (colors == null || colors.Count() < 3)
							colors = new Color[] { ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor1), ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor2), EpAplUtilities.ASP_COLORTABLE.Background };
						float[] colLGFactors = new float[] { 0f, 0.4f, 1f };
						Rectangle R = new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width, dgv.ColumnHeadersHeight);
						using (System.Drawing.Drawing2D.LinearGradientBrush b = EpH_GraphicsUtil.EpH_GetLGB(R, colors, colLGFactors)) {
							int dicLeftMargin = 1;
							if (R.Left == 0) { dicLeftMargin = 0; }
							e.Graphics.FillRectangle(b, R);
							using (Pen p = dgv.GridColor.EpH_PenFromColor()) {
								if (dgv.BorderStyle == BorderStyle.None) {
									e.Graphics.DrawLine(p, new Point(R.Left, R.Top), new Point(R.Right, R.Top));
								}
								e.Graphics.DrawLine(p, new Point(R.Left, R.Bottom - 1), new Point(R.Right, R.Bottom - 1));
								e.Graphics.DrawLine(p, new Point(R.Left - dicLeftMargin, R.Top), new Point(R.Left - dicLeftMargin, R.Bottom - 1));
                                //crtanje desne linije, mada nekada i ne treba da se crta(kad je poslednja desna kolona)...
                                var currentCellBounds = dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);

                                // Draws the right line only when this header's visible right edge
                                // is within one pixel of the clip's right edge, as in the default
                                // overload.
                                if (!(currentCellBounds.Right < (e.ClipBounds.Right - 1))) {
                                    e.Graphics.DrawLine(p, new Point(R.Right - 1, R.Top), new Point(R.Right - 1, R.Bottom - 1));
                                }

                                var sortingImage = new Rectangle(R.Right - 14, R.Top + 3, 12, 12);
								if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending) {
									e.Graphics.DrawImage(Resources.AspUpRed, sortingImage);
								} else if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Descending) {
									e.Graphics.DrawImage(Resources.AspDownRed, sortingImage);
								}
								TextRenderer.DrawText(e.Graphics, dgv.Columns[e.ColumnIndex].HeaderText, dgv.DefaultCellStyle.Font, e.CellBounds, foreColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
							}
						}
						e.Handled = true;
					}
				}
			}catch { }						
		}

		/// <summary>
		/// Paints column headers stacked in bands: one band per group level that contains this
		/// column, and below them the column's own caption. Columns without groups fall back to the
		/// single-row painter with the colour table's header colours.
		/// </summary>
		public static void EpH_CustomPaintColumnMultiHeaderDark(this DataGridView dgv,
		                                                    DataGridViewCellPaintingEventArgs e,
		                                                    EpH_DGV_MultiHeaderList headers)
		{
			try
			{
				if (e.RowIndex == -1) {
					if (dgv != null) {
						
						Color[] headerBackColors  = EpAplUtilities.ASP_COLORTABLE.EpH_DGV_HeaderBackColor;
						Color headerForeColor = EpAplUtilities.ASP_COLORTABLE.EpH_DGV_HeaderForeColor;
						// GetColumnHeaders returns the group entries that cover this column; an
						// empty list means the column has no group bands.
						List<EpH_DGV_MultiHeader> levels = headers.GetColumnHeaders(e.ColumnIndex);
						if (levels.Count > 0)
						{

							using (Pen p = dgv.GridColor.EpH_PenFromColor())
							{
								if (headerBackColors == null || headerBackColors.Count() < 3)
									headerBackColors = new Color[] { ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor1), ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor2), EpAplUtilities.ASP_COLORTABLE.Background };
								float[] colLGFactors = new float[] { 0f, 0.4f, 1f };
								// Two copies of the cell bounds are kept: one for the gradient
								// fill of the whole cell, and one that is cut down into the
								// caption area below the bands.
								Rectangle columnHeaderRectangle = e.CellBounds;
								Rectangle fullColumnHeaderRectangle = e.CellBounds;
								using (var headerBackBrush = EpH_GraphicsUtil.EpH_GetLGB(columnHeaderRectangle, headerBackColors, colLGFactors))
								{
									e.Graphics.FillRectangle(headerBackBrush, columnHeaderRectangle);
								}
								// Each band is painted in full by every column that belongs to the
								// group, so the band's text and frame are redrawn whenever any of
								// its columns repaints.
								foreach (var item in levels)
								{
									int groupWidth = 0;
									bool groupXSet = false;
									int groupX = 0;
									// Display rectangles with cutOverflow false: a column that is
									// hidden or scrolled out of view gives an empty rectangle,
									// adding no width and never setting the band's X.
									var firstStaticColumnRect = dgv.GetCellDisplayRectangle(item.FirstColumn, -1, false);
									if (firstStaticColumnRect.Width > 0)
									{
										if (!groupXSet)
										{
											groupX = firstStaticColumnRect.X;
											groupXSet = true;
										}
									}
									groupWidth += firstStaticColumnRect.Width;
									// izracunaj sirinu do poslednje kolone
									foreach (var clm in item.COLLAPSE_FROM_TO_LIST)
									{
										var lastStaticColumnRect = dgv.GetCellDisplayRectangle(clm, -1, false);
										if (lastStaticColumnRect.Width > 0)
										{
											if (!groupXSet)
											{
												groupX = lastStaticColumnRect.X;
												groupXSet = true;
											}
										}
										groupWidth += lastStaticColumnRect.Width;
									}
									// The band is moved one pixel left so its frame overlaps the
									// previous column's line instead of doubling it.
									groupX--;
									// The band row comes from the entry's Level: with a header row
									// height of 20, an entry at level 1 over columns at X 100 with
									// widths 80 and 60 gets (99, 20, 140, 20).
									var headerRectangle = new Rectangle(groupX, headers.EpH_DGV_HeaderRowHeight * item.Level, groupWidth, headers.EpH_DGV_HeaderRowHeight);
									using (var headerBackBrush = EpH_GraphicsUtil.EpH_GetLGB(columnHeaderRectangle, headerBackColors, colLGFactors))
									{
										// With a collapse box, the fill starts 16 pixels further
										// right and is 16 pixels narrower, leaving the box's
										// corner unpainted.
										var backHeaderRectangle = new Rectangle(headerRectangle.X + (item.CollapseExpandBox ? 16 : 0), headerRectangle.Y, headerRectangle.Width - (item.CollapseExpandBox ? 16 : 0), headerRectangle.Height);
										e.Graphics.FillRectangle(headerBackBrush, backHeaderRectangle);
									}
									e.Graphics.DrawRectangle(p, headerRectangle);
									// The text rectangle is narrowed by the same 16 pixels after
									// the frame is drawn, so the caption is centred in the space
									// right of the box.
									if (item.CollapseExpandBox)
									{
										headerRectangle.X += 16;
										headerRectangle.Width -= 16;

									}
									// Text narrower than the band wraps if needed; wider text is
									// drawn with WordEllipsis so it is cut with an ellipsis
									// instead of spilling over.
									if (TextRenderer.MeasureText(item.Text, dgv.DefaultCellStyle.Font).Width < headerRectangle.Width)
									{
										TextRenderer.DrawText(e.Graphics, item.Text, dgv.DefaultCellStyle.Font, headerRectangle, headerForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
									}
									else
									{
										TextRenderer.DrawText(e.Graphics, item.Text, dgv.DefaultCellStyle.Font, headerRectangle, headerForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
									}
								}
								// informatino row
								if (fullColumnHeaderRectangle.X > 0)
								{
									// The caption area also moves one pixel left, except for a
									// column at X 0, whose frame must stay inside the grid.
									fullColumnHeaderRectangle.X -= 1;
								}
								// The caption area starts below all bands: two levels at 20 pixels
								// in a 70-pixel header give Y 40 and height 29. This assumes the
								// bands use levels 0 to Count minus 1.
								fullColumnHeaderRectangle.Y = levels.Count * headers.EpH_DGV_HeaderRowHeight;
								fullColumnHeaderRectangle.Height = dgv.ColumnHeadersHeight - (levels.Count * headers.EpH_DGV_HeaderRowHeight) - 1;
								e.Graphics.DrawRectangle(p, fullColumnHeaderRectangle);
								var sortingImage = new Rectangle(fullColumnHeaderRectangle.Right - 14, fullColumnHeaderRectangle.Top + 2, 12, 12);
								if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending)
								{
									e.Graphics.DrawImage(Resources.AspUpRed, sortingImage);
									// When a sort arrow is drawn, the caption rectangle loses 14
									// pixels on the right so the centred text does not run under
									// the arrow.
									fullColumnHeaderRectangle.Width -= 14;
								}
								else if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Descending)
								{
									e.Graphics.DrawImage(Resources.AspDownRed, sortingImage);
									fullColumnHeaderRectangle.Width -= 14;
								}
								TextRenderer.DrawText(e.Graphics, dgv.Columns[e.ColumnIndex].HeaderText, dgv.DefaultCellStyle.Font, fullColumnHeaderRectangle, headerForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
							}

							e.Handled = true;
						}
						else
						{
							// Both branches call the same overload; a null or short colour array
							// from the table is replaced with defaults inside that overload.
							if (dgv.Columns[e.ColumnIndex] as IEpDGV_TextBoxColumnHeader != null)
							{
								EpH_CustomPaintColumnHeader(dgv, e, headerBackColors,headerForeColor);
							}
							else
							{
								EpH_CustomPaintColumnHeader(dgv, e, headerBackColors, headerForeColor);
							}
							//  standard painting...
						}

					}
				}
			}catch { }
		}
		
		/// <summary>
		/// Band painter like EpH_CustomPaintColumnMultiHeaderDark, but group widths use only the
		/// visible parts of each column, and columns without groups are painted inline rather than
		/// delegated. Sort arrow and caption steps are skipped for the corner cell (column -1).
		/// </summary>
		public static void EpH_CustomPaintColumnHeaderDark(this DataGridView dgv, DataGridViewCellPaintingEventArgs e, EpH_DGV_MultiHeaderList headers) {
			try {
				if (e.RowIndex == -1) {
					if (dgv != null) {
						Color[] columnHeaderBackColor = EpAplUtilities.ASP_COLORTABLE.EpH_DGV_HeaderBackColor;
						Color columnHeaderForeColor = EpAplUtilities.ASP_COLORTABLE.EpH_DGV_HeaderForeColor;
						List<EpH_DGV_MultiHeader> levels = headers.GetColumnHeaders(e.ColumnIndex);
						if (levels.Count > 0) {
							using (Pen dgvGridColorPen = dgv.GridColor.EpH_PenFromColor()) {
								if (columnHeaderBackColor == null || columnHeaderBackColor.Count() < 3)
									columnHeaderBackColor = new Color[] { ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor1), ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor2), EpAplUtilities.ASP_COLORTABLE.Background };
								float[] colLGFactors = new float[] { 0f, 0.4f, 1f };
								Rectangle columnHeaderRectangle = e.CellBounds;
								Rectangle fullColumnHeaderRectangle = e.CellBounds;
								using (var headerBackBrush = EpH_GraphicsUtil.EpH_GetLGB(columnHeaderRectangle, columnHeaderBackColor, colLGFactors)) {
									e.Graphics.FillRectangle(headerBackBrush, columnHeaderRectangle);
								}
								foreach (var item in levels) {
									int groupWidth = 0;
									bool groupXSet = false;
									int groupX = 0;
									// cutOverflow true: a column partly scrolled out of view adds
									// only its visible width, so the band spans just the on-screen
									// part of the group.
									var firstStaticColumnRect = dgv.GetCellDisplayRectangle(item.FirstColumn, -1, true);
									if (firstStaticColumnRect.Width > 0) {
										if (!groupXSet) {
											groupX = firstStaticColumnRect.X;
											groupXSet = true;
										}
									}
									groupWidth += firstStaticColumnRect.Width;
									// izracunaj sirinu do poslednje kolone
									foreach (var clm in item.COLLAPSE_FROM_TO_LIST) {
										var lastStaticColumnRect = dgv.GetCellDisplayRectangle(clm, -1, true);
										if (lastStaticColumnRect.Width > 0) {
											if (!groupXSet) {
												groupX = lastStaticColumnRect.X;
												groupXSet = true;
											}
										}
										groupWidth += lastStaticColumnRect.Width;
									}
									groupX--;
									var headerRectangle = new Rectangle(groupX, headers.EpH_DGV_HeaderRowHeight * item.Level, groupWidth, headers.EpH_DGV_HeaderRowHeight);
									using (var headerBackBrush = EpH_GraphicsUtil.EpH_GetLGB(columnHeaderRectangle, columnHeaderBackColor, colLGFactors)) {
										var backHeaderRectangle = new Rectangle(headerRectangle.X + (item.CollapseExpandBox ? 16 : 0), headerRectangle.Y, headerRectangle.Width - (item.CollapseExpandBox ? 16 : 0), headerRectangle.Height);
										e.Graphics.FillRectangle(headerBackBrush, backHeaderRectangle);
									}
									e.Graphics.DrawRectangle(dgvGridColorPen, headerRectangle);
									if (item.CollapseExpandBox) {
										headerRectangle.X += 16;
										headerRectangle.Width -= 16;

									}
									if (TextRenderer.MeasureText(item.Text, dgv.DefaultCellStyle.Font).Width < headerRectangle.Width) {
										TextRenderer.DrawText(e.Graphics, item.Text, dgv.DefaultCellStyle.Font, headerRectangle, columnHeaderForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
									} else {
										TextRenderer.DrawText(e.Graphics, item.Text, dgv.DefaultCellStyle.Font, headerRectangle, columnHeaderForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
									}
								}
								// informatino row
								if (fullColumnHeaderRectangle.X > 0) {
									fullColumnHeaderRectangle.X -= 1;
								}
								fullColumnHeaderRectangle.Y = levels.Count * headers.EpH_DGV_HeaderRowHeight;
								fullColumnHeaderRectangle.Height = dgv.ColumnHeadersHeight - (levels.Count * headers.EpH_DGV_HeaderRowHeight) - 1;
								e.Graphics.DrawRectangle(dgvGridColorPen, fullColumnHeaderRectangle);

								// Index -1 is the top-left corner header, which has no column to
								// read a sort direction or caption from.
								if (e.ColumnIndex >= 0) {
									var sortingImage = new Rectangle(fullColumnHeaderRectangle.Right - 14, fullColumnHeaderRectangle.Top + 2, 12, 12);
									if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending) {
										e.Graphics.DrawImage(Resources.AspUpRed, sortingImage);
										fullColumnHeaderRectangle.Width -= 14;
									} else if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Descending) {
										e.Graphics.DrawImage(Resources.AspDownRed, sortingImage);
										fullColumnHeaderRectangle.Width -= 14;
									}
								}


								// The caption rectangle is reset to this header's visible part, so
								// text stays centred over what can be seen when the column is half
								// scrolled out; this replaces the 14-pixel narrowing made for the
								// sort arrow.
								var currentCellBounds = dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
								var headerWidth       = currentCellBounds.Width;
								fullColumnHeaderRectangle.Width = headerWidth;
								fullColumnHeaderRectangle.X = dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true).X;
								
								if (e.ColumnIndex >= 0) {
									TextRenderer.DrawText(e.Graphics,
									                      dgv.Columns[e.ColumnIndex].HeaderText,
									                      dgv.DefaultCellStyle.Font,
									                      fullColumnHeaderRectangle,
									                      columnHeaderForeColor,
									                      TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
								}
							}

							e.Handled = true;
						} else {
							//  standard painting...
							float[] colLGFactors = new float[] { 0f, 0.4f, 1f };
							
							// Inline single-row header, the same steps as the foreColor overload,
							// using the colour table's colours as they are, without the
							// three-colour fallback.
							Rectangle R = new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width, dgv.ColumnHeadersHeight);
							using (System.Drawing.Drawing2D.LinearGradientBrush b = EpH_GraphicsUtil.EpH_GetLGB(R, columnHeaderBackColor, colLGFactors)) {
								int dicLeftMargin = 1;
								if (R.Left == 0) { dicLeftMargin = 0; }
								e.Graphics.FillRectangle(b, R);
								using (Pen p = dgv.GridColor.EpH_PenFromColor()) {
									if (dgv.BorderStyle == BorderStyle.None) {
										e.Graphics.DrawLine(p, new Point(R.Left, R.Top), new Point(R.Right, R.Top));
									}
									e.Graphics.DrawLine(p, new Point(R.Left, R.Bottom - 1), new Point(R.Right, R.Bottom - 1));
									e.Graphics.DrawLine(p, new Point(R.Left - dicLeftMargin, R.Top), new Point(R.Left - dicLeftMargin, R.Bottom - 1));


									var currentCellBounds = dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
									
									// Right edge line only for the header whose visible part
									// reaches the clip's right edge, as in the single-row
									// painters.
									if(!(currentCellBounds.Right < (e.ClipBounds.Right - 1)))
									{
										e.Graphics.DrawLine(p, new Point(R.Right - 1, R.Top), new Point(R.Right - 1, R.Bottom - 1));
									}
									if (e.ColumnIndex >= 0) {
										var sortingImage = new Rectangle(R.Right - 14, R.Top + 3, 12, 12);
										if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending) {
											e.Graphics.DrawImage(Resources.AspUpRed, sortingImage);
										} else if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Descending) {
											e.Graphics.DrawImage(Resources.AspDownRed, sortingImage);
										}
									}
									if (e.ColumnIndex >= 0) {
										TextRenderer.DrawText(e.Graphics, dgv.Columns[e.ColumnIndex].HeaderText,
										                      dgv.DefaultCellStyle.Font,
										                      dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true),
										                      columnHeaderForeColor,
										                      TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
									}
								}
							}
							e.Handled = true;
						}
					}
				}
			}catch { }
		}
		
		/// <summary>
		/// Paints row-header cells with a caller colour, or with alternating shades of the cell's
		/// own back colour when the colour is Color.Empty, then lets PaintContent draw the header
		/// glyphs and text.
		/// </summary>
		public static void EpH_CustomPaintRowHeaderColumn(this DataGridView dgv,
		                                                  DataGridViewCellPaintingEventArgs e, Color color) {
			try {
				Color backColor = Color.Empty;
				// The shading order is the reverse of the other striped painters: even rows get
				// Light and odd rows LightLight of the cell back colour.
				if (color.Equals(Color.Empty)) {
					backColor = e.RowIndex % 2 == 0 ? ControlPaint.Light(e.CellStyle.BackColor) : ControlPaint.LightLight(e.CellStyle.BackColor);
				} else {
					backColor = color;
				}
				SolidBrush cellBackground = new SolidBrush(backColor);
				// The frame rectangle sits one pixel up and is one pixel narrower, so its top edge
				// overlaps the row above and its right edge stays inside the cell.
				var paintBounds = new Rectangle(e.CellBounds.X, e.CellBounds.Y - 1, e.CellBounds.Width - 1, e.CellBounds.Height);
				e.Graphics.FillRectangle(cellBackground, e.CellBounds);
				e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), paintBounds);
				e.PaintContent(paintBounds);
				e.Handled = true;

			}catch { }
		}
		
		/// <summary>
		/// Band header painter in the grid's own colours: the first group level may bring its own
		/// three colours, and columns without groups go to the single-row painter, using the
		/// column's HEADER_COLORS when it implements IEpDGV_TextBoxColumnHeader.
		/// </summary>
		public static void EpH_CustomPaintColumnMultiHeader(this DataGridView dgv,
		                                                    DataGridViewCellPaintingEventArgs e,
		                                                    EpH_DGV_MultiHeaderList headers) {
			try {
				if (e.RowIndex == -1) {
					if (dgv != null) {
						List<EpH_DGV_MultiHeader> levels = headers.GetColumnHeaders(e.ColumnIndex);
						if (levels.Count > 0) {
							using (Pen p = dgv.GridColor.EpH_PenFromColor()) {
								// first level header with specific color
								Color[] headerBackColor = new Color[] { ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor1), ControlPaint.Light(EpAplUtilities.ASP_COLORTABLE.BandCollapsedBgColor2), EpAplUtilities.ASP_COLORTABLE.Background };
								// HEADER_COLORS of the first level is used in the order [1], [2],
								// [0] as the gradient's start, middle and end, so it needs at
								// least three entries; a shorter array throws and the catch ends
								// painting.
								if (levels[0].HEADER_COLORS != null) {
									headerBackColor = new Color[] { levels[0].HEADER_COLORS[1], levels[0].HEADER_COLORS[2], levels[0].HEADER_COLORS[0] };
								}

								float[] colLGFactors = new float[] { 0f, 0.4f, 1f };
								Rectangle columnHeaderRectangle = e.CellBounds;
								Rectangle actualRect            = e.CellBounds;
								// PAINT BACKGROUND OF EACH COLUMN
								using (var headerBackBrush = EpH_GraphicsUtil.EpH_GetLGB(columnHeaderRectangle, headerBackColor, colLGFactors)) {
									e.Graphics.FillRectangle(headerBackBrush, columnHeaderRectangle);
								}
								
								foreach (var item in levels)
								{
									int groupWidth = 0;
									bool groupXSet = false;
									int groupX = 0;
									var firstStaticColumnRect = dgv.GetCellDisplayRectangle(item.FirstColumn, -1, false);
									if (firstStaticColumnRect.Width > 0) {
										if (!groupXSet) {
											groupX = firstStaticColumnRect.X;
											groupXSet = true;
										}
									}
									groupWidth += firstStaticColumnRect.Width;
									// izracunaj sirinu do poslednje kolone
									foreach (var clm in item.COLLAPSE_FROM_TO_LIST) {
										var lastStaticColumnRect = dgv.GetCellDisplayRectangle(clm, -1, false);
										if (lastStaticColumnRect.Width > 0) {
											if (!groupXSet) {
												groupX = lastStaticColumnRect.X;
												groupXSet = true;
											}
										}
										groupWidth += lastStaticColumnRect.Width;
									}
									groupX--;
									var headerRectangle = new Rectangle(groupX, headers.EpH_DGV_HeaderRowHeight * item.Level, groupWidth, headers.EpH_DGV_HeaderRowHeight);
									using (var headerBackBrush = EpH_GraphicsUtil.EpH_GetLGB(columnHeaderRectangle, headerBackColor, colLGFactors)) {
										var backHeaderRectangle = new Rectangle(headerRectangle.X + (item.CollapseExpandBox ? 16 : 0), headerRectangle.Y, headerRectangle.Width - (item.CollapseExpandBox ? 16 : 0), headerRectangle.Height);
										e.Graphics.FillRectangle(headerBackBrush, backHeaderRectangle);
									}
									e.Graphics.DrawRectangle(p, headerRectangle);
									if (item.CollapseExpandBox) {
										headerRectangle.X += 16;
										headerRectangle.Width -= 16;

									}
									if (TextRenderer.MeasureText(item.Text, dgv.DefaultCellStyle.Font).Width < headerRectangle.Width) {
										TextRenderer.DrawText(e.Graphics, item.Text, dgv.DefaultCellStyle.Font, headerRectangle, dgv.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
									} else {
										TextRenderer.DrawText(e.Graphics, item.Text, dgv.DefaultCellStyle.Font, headerRectangle, dgv.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
									}
								}
								// informatino row
								if (actualRect.X > 0) {
									actualRect.X -= 1;
								}
								actualRect.Y = levels.Count * headers.EpH_DGV_HeaderRowHeight;
								actualRect.Height = dgv.ColumnHeadersHeight - (levels.Count * headers.EpH_DGV_HeaderRowHeight) - 1;
								e.Graphics.DrawRectangle(p, actualRect);
								var sortingImage = new Rectangle(actualRect.Right - 14, actualRect.Top + 2, 12, 12);
								if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending) {
									e.Graphics.DrawImage(Resources.AspUpRed, sortingImage);
									actualRect.Width -= 14;
								} else if (dgv.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Descending) {
									e.Graphics.DrawImage(Resources.AspDownRed, sortingImage);
									actualRect.Width -= 14;
								}
								TextRenderer.DrawText(e.Graphics, dgv.Columns[e.ColumnIndex].HeaderText, dgv.DefaultCellStyle.Font, actualRect, dgv.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
							}

							e.Handled = true;
						} else {
							//  standard painting...

							if (dgv.Columns[e.ColumnIndex] is IEpDGV_TextBoxColumnHeader)
							{
								// That overload replaces a null or short HEADER_COLORS array with
								// the defaults.
								EpH_CustomPaintColumnHeader(dgv, e, ((IEpDGV_TextBoxColumnHeader)dgv.Columns[e.ColumnIndex]).HEADER_COLORS);
                            }
							else
							{
								EpH_CustomPaintColumnHeader(dgv, e);
							}							
						}
					}
				}
			}catch { }
		}
		
		
		
		/// <summary>
		/// A press on a column header makes the first row's cell in that column current and selects
		/// that row; an empty grid is left alone, and the corner header (column -1) throws and is
		/// ignored.
		/// </summary>
		public static void EpH_CellMouseDownHeader(this DataGridView dgv, DataGridViewCellMouseEventArgs e) {
			// header
			if (e.RowIndex < 0) {
				try {
					if (dgv.RowCount > 0) {
						dgv.CurrentCell = dgv.Rows[0].Cells[e.ColumnIndex];
						dgv.Rows[0].Selected = true;
					}
				} catch {
				}
			}
		}
		
		/// <summary>
		/// Moves the current cell to the given row and column and selects the row; negative indexes
		/// are ignored, and indexes past the end throw inside the try and are swallowed.
		/// </summary>
		public static void EpH_SetSpecificRow(this DataGridView dgv, int rowIndex, int columnIndex) {
			if (rowIndex >-1 && columnIndex >-1) {
				try {
					if (dgv.RowCount > 0) {
						dgv.CurrentCell = dgv.Rows[rowIndex].Cells[columnIndex];
						dgv.Rows[rowIndex].Selected = true;
					}
				} catch {
				}
			}
		}
		
		/// <summary>
		/// Finds a column by DataPropertyName ignoring case and surrounding spaces, returning the
		/// first match in column Index order or null when none matches or the name is null. Callers
		/// here read .Index from the result, so they need the column to exist.
		/// </summary>
		public static DataGridViewColumn EpH_GetColumnByDataPropertyName(this DataGridView dgv, string dataPropertyName) {
			DataGridViewColumn column = null;
			try {
				// ToLower uses the current culture, so names are compared with that culture's case
				// rules.
				column = dgv.Columns.Cast<DataGridViewColumn>().Where(p => p.DataPropertyName.ToLower().Trim() == dataPropertyName.ToLower().Trim()).First();
			} catch {
			}
			return column;
		}
		
		/// <summary>
		/// Counts columns whose Visible flag is set, regardless of whether they are scrolled into
		/// view; any exception returns 0.
		/// </summary>
		public static int EpH_GetDatagridViewVisibleColumnCount(this DataGridView grid) {
			int count = 0;
			try {
				count = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible == true).Count();
			} catch {
			}
			return count;
		}
		
		/// <summary>
		/// Returns the visible column with the highest DisplayIndex, the rightmost one as shown, or
		/// null when none is visible.
		/// </summary>
		public static DataGridViewColumn EpH_GetLastVisibleDatagridViewColumn(this DataGridView grid) {
			DataGridViewColumn lastColumn = null;
			try {
				lastColumn = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible == true).OrderByDescending(c => c.DisplayIndex).FirstOrDefault();
			} catch {
			}
			return lastColumn;
		}
		
		/// <summary>
		/// "N" plus the place count gives a standard numeric format with group separators: 2 places
		/// become "N2", so 1234.5 shows as "1,234.50" under a culture using comma groups and a
		/// point decimal.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleNumeric(this DataGridViewCellStyle csNumeric, int decimalPlaces) {
			csNumeric.Alignment      = DataGridViewContentAlignment.MiddleRight;
			csNumeric.Format         = ("N" + decimalPlaces.ToString());
			return csNumeric;
		}
		
		/// <summary>
		/// Right-aligns and stores any format string the caller gives; a null format throws at
		/// ToString.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleNumeric(this DataGridViewCellStyle csNumeric, string format) {
			csNumeric.Alignment      = DataGridViewContentAlignment.MiddleRight;
			csNumeric.Format         = format.ToString();
			return csNumeric;
		}
		
		/// <summary>
		/// Right-aligns numbers with a custom grouped format of exactly the given decimal places
		/// and marks the style through its Tag.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleDecimalCustom(this DataGridViewCellStyle csNumeric, int decimalPlaces) {
			csNumeric.Alignment      = DataGridViewContentAlignment.MiddleRight;
			// "," and "." are the format's group and decimal placeholders, which the current
			// culture's separators replace when formatting: 2 places give "#,##0.00".
			string customFormat = "#,##0." + new string('0',decimalPlaces);
			csNumeric.Format  = customFormat;
			// The Tag is set to EpH_ExportToAnyTagState.CustomDecimalFormat, overwriting any
			// earlier Tag on this style object.
			csNumeric.Tag = EpH_ExportToAnyTagState.CustomDecimalFormat;
			return csNumeric;
		}
		
		/// <summary>
		/// Fixed two decimals without group separators: 1234.5 shows as "1234.50", with the
		/// culture's decimal separator.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleNumeric(this DataGridViewCellStyle csNumeric) {
			csNumeric.Alignment      = DataGridViewContentAlignment.MiddleRight;
			csNumeric.Format         = ("#0.00");
			return csNumeric;
		}
		
		/// <summary>
		/// The custom format "0" shows whole numbers with no decimals or group separators,
		/// right-aligned.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleInt(this DataGridViewCellStyle csInt) {
			csInt.Alignment          = DataGridViewContentAlignment.MiddleRight;
			csInt.Format             = "0";
			return csInt;
		}
		
		/// <summary>
		/// Centred 24-hour time of day: HH gives hours 00 to 23, and ":" is the culture's time
		/// separator.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleDayTime(this DataGridViewCellStyle csDayTime) {
			csDayTime.Alignment      = DataGridViewContentAlignment.MiddleCenter;
			csDayTime.Format         = "HH:mm:ss";
			return csDayTime;
		}
		
		/// <summary>
		/// A blank format falls back to day, month and four-digit year joined by dots; in custom
		/// date formats "." is a literal, so the dots appear whatever the culture.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleDate(this DataGridViewCellStyle csDate, string format) {
			if(format.EpH_IsNullOrWhiteSpace())
			{
				format               = "dd.MM.yyyy";
			}
			csDate.Alignment         = DataGridViewContentAlignment.MiddleCenter;
			csDate.Format             = format;
			return csDate;
		}
		
		/// <summary>
		/// Same as EpH_CellStyleDate with a date-and-24-hour-time fallback format.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleDateTime(this DataGridViewCellStyle csDate, string format) {
			if(format.EpH_IsNullOrWhiteSpace())
			{
				format               = "dd.MM.yyyy HH:mm:ss";
			}
			
			csDate.Alignment         = DataGridViewContentAlignment.MiddleCenter;
			csDate.Format             = format;
			return csDate;
		}
		
		/// <summary>
		/// "00:00" is a numeric custom format where ":" is a literal, so an integer such as 930
		/// shows as "09:30" and 1545 as "15:45"; five-digit values keep all digits before the
		/// colon.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleIntToTime(this DataGridViewCellStyle csIntTime) {
			csIntTime.Alignment      = DataGridViewContentAlignment.MiddleCenter;
			csIntTime.Format         = "00:00";
			return csIntTime;
		}
		
		/// <summary>
		/// Sets a barcode font of the given size, 20 when the size is zero or negative, left-aligns
		/// the text and tags the style with EpH_ExportToAnyTagState.Font3Of9.
		/// </summary>
		public static DataGridViewCellStyle EpH_CellStyleFont3Of9(this DataGridViewCellStyle csFont3Of9, float fontSize) {
			if (fontSize <= 0f) {
				fontSize = 20f;
			}
			csFont3Of9.Alignment     = DataGridViewContentAlignment.MiddleLeft;
			csFont3Of9.Font          = new Font("3 of 9 Barcode", fontSize);
			csFont3Of9.Tag           = EpH_ExportToAnyTagState.Font3Of9;

			return csFont3Of9;
		}
		
		// dgv methods
		public static void EpH_DGV_SetAllColumnsSortMode(this DataGridView dgv, DataGridViewColumnSortMode sortMode)
		{
			// Select with a side effect only runs when the query is enumerated, which ToList
			// forces; the list itself is discarded. A column that refuses the sort mode throws,
			// and the columns before it keep their new setting.
			try
			{
				var columnCollection = dgv.Columns.OfType<DataGridViewColumn>().Select(c=>{c.SortMode = sortMode;return c;}).ToList();
			}catch{}						
		}
		
		/// <summary>
		/// Shows or hides every column through the same Select-and-ToList pattern; hiding a column
		/// that holds the current cell can throw, which is swallowed part-way.
		/// </summary>
		public static void EpH_DGV_SetAllColumnsVisible(this DataGridView dgv,bool visible)
		{
			try
			{
				var columnCollection = dgv.Columns.OfType<DataGridViewColumn>().Select(c=>{c.Visible=visible;return c;}).ToList();
			}catch{}						
		}
		
		public static void EpH_DGV_SetAllColumnsReadOnly(this DataGridView dgv,bool readOnly)
		{
			try
			{
				var columnCollection = dgv.Columns.OfType<DataGridViewColumn>().Select(c=>{c.ReadOnly=readOnly;return c;}).ToList();
			}catch{}						
		}
		
		/// <summary>
		/// Sets Resizable on every column; turning resizing on also sets AutoSizeMode to NotSet so
		/// each column follows the grid's AutoSizeColumnsMode instead of a column-level auto-size
		/// setting.
		/// </summary>
		public static void EpH_DGV_SetAllColumnsResizable(this DataGridView dgv,DataGridViewTriState resizable)
		{
			try
			{
				// Only the True state touches AutoSizeMode; False and NotSet change Resizable
				// alone.
				if(resizable == DataGridViewTriState.True)
				{
					var columnCollection = dgv.Columns.OfType<DataGridViewColumn>().Select(c=>
					                                                                       {
					                                                                           c.Resizable = resizable;
					                                                                           c.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
					                                                                           return c;
					                                                                       }).ToList();
				}else{
					var columnCollection = dgv.Columns.OfType<DataGridViewColumn>().Select(c=>
					                                                                       {
					                                                                           c.Resizable = resizable;
					                                                                           return c;
					                                                                       }).ToList();
				}
				
			}catch{}						
		}
		
		/// <summary>
		/// MinimumWidth must be at least 2, so a smaller value throws on the first column and no
		/// column is changed.
		/// </summary>
		public static void EpH_DGV_SetAllColumnsMinimumWidth(this DataGridView dgv, int minimumWidth)
		{
			try
			{
				var columnCollection = dgv.Columns.OfType<DataGridViewColumn>().Select(c=>{c.MinimumWidth=minimumWidth;return c;}).ToList();
			}catch{}						
		}
		
		/// <summary>
		/// For each column with a collapse box, pushes its GroupColor to itself and the columns
		/// after it by index. Every column in that range must implement IEpDGV_TextBoxColumnHeader:
		/// the cast throws on any other, and the catch ends the loop.
		/// </summary>
		public static void EpH_DGV_SetAllColumnsHeaderColor (this DataGridView DGV)
		{
			try {
				List<IEpDGV_TextBoxColumnHeader> result = DGV.Columns.OfType<IEpDGV_TextBoxColumnHeader>().Where(p => p.CollapseExpandBox == true).ToList();
				foreach (var item in result) {
					// The loop is inclusive: Column_ID 4 with GroupColumnCount 2 colours columns
					// 4, 5 and 6.
					for (int i = 0; i <= item.GroupColumnCount; i++) {
						var clmIndex = item.Column_ID + i;
						((IEpDGV_TextBoxColumnHeader)DGV.Columns[clmIndex]).EpDGV_TextBoxColumnHeader_SetGroupHeaderColor(item.GroupColor);
					}
				}
			} catch {
			}
		}
		
		/// <summary>
		/// Turns double buffering on or off through reflection, because Control.DoubleBuffered is
		/// not public; double buffering lets a grid that is redrawn often avoid flicker.
		/// </summary>
		public static void EpH_DGV_DoubleBuffered(this DataGridView dgv, bool setting)
        {            
		    Type dgvType = dgv.GetType();
		    // GetProperty on the grid's runtime type also finds the non-public instance property
		    // inherited from Control.
		    System.Reflection.PropertyInfo pi = dgvType.GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		    pi.SetValue(dgv, setting, null);
		}


		/// <summary>
		/// Static broker through which any code can announce that a grid should sleep or wake;
		/// handlers register once for all grids and get the grid as an argument.
		/// </summary>
		public static class EpH_DGV_TriggerSleepBroker
		{
			public delegate void TriggerSleepChangedEventHandler(DataGridView dgv, bool sleep);
			/// <summary>
			/// One private delegate backs the public event, so everything subscribed anywhere
			/// shares the same invocation list for the lifetime of the process.
			/// </summary>
			private static TriggerSleepChangedEventHandler TriggerSleepChanged;
			/// <summary>
			/// Explicit add and remove forward to the private field, so the event can be raised
			/// only through OnStaticTriggerSleepChanged.
			/// </summary>
			public static event TriggerSleepChangedEventHandler StaticTriggerSleepChanged {
				add {
					TriggerSleepChanged += value;
				}
				remove {
					TriggerSleepChanged -= value;
				}
			}

			/// <summary>
			/// Invokes every subscriber synchronously; an exception from one handler is swallowed
			/// and the handlers after it in the list are not called.
			/// </summary>
			public static void OnStaticTriggerSleepChanged(DataGridView dgv, bool sleep) {
				try {
					if (TriggerSleepChanged != null)
						TriggerSleepChanged(dgv, sleep);
				} catch { }
			}
		}
		
		/// <summary>
		/// Toggles a collapsible column group when its header's collapse box is left-clicked,
		/// hiding or showing the columns listed in COLLAPSE_FROM_TO_LIST.
		/// </summary>
		public static void EpH_DGV_ColumnCollapseExpandBoxMouseClick(this DataGridView dgv, DataGridViewCellMouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				Point hitArea = e.Location;
				Rectangle celija = dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
				// e.X and e.Y are relative to the clicked cell, so the cell's display position is
				// added back to get a grid point for HitTest.
				DataGridView.HitTestInfo hit = dgv.HitTest(celija.X + e.X, celija.Y + e.Y);
				if (hit.Type == DataGridViewHitTestType.ColumnHeader) {
					// The collapse box is the 10-pixel square 4 pixels in from the header cell's
					// top-left corner, tested against the cell-relative click point.
					Rectangle R = new Rectangle(4, 4, 10, 10);
					if (dgv.Columns[e.ColumnIndex] is IEpDGV_TextBoxColumnHeader) {
						if (((IEpDGV_TextBoxColumnHeader)dgv.Columns[e.ColumnIndex]).CollapseExpandBox) {
							if (R.Contains(hitArea.X, hitArea.Y)) {
								try {
									// IsCollapsed is flipped first and the new state drives
									// visibility: collapsed hides the listed columns, expanded
									// shows them again.
									var collapsed = ((IEpDGV_TextBoxColumnHeader)dgv.Columns[e.ColumnIndex]).IsCollapsed = !((IEpDGV_TextBoxColumnHeader)dgv.Columns[e.ColumnIndex]).IsCollapsed;
									// ToList then Count forces the Select so each listed column
									// gets its Visible flag; a column that cannot be hidden throws
									// and the rest stay as they were.
									var x = dgv.Columns.OfType<DataGridViewColumn>().Where(p => ((IEpDGV_TextBoxColumnHeader)dgv.Columns[e.ColumnIndex]).COLLAPSE_FROM_TO_LIST.Contains(p.Index)).ToList().Select(p => { p.Visible = !collapsed; return p; }).Count();
								} catch {
								}
							}
						}
					}
				}
			}
		}

		// CheckBoxCell custom paint with color mark and text on left side
		public static void EpH_CheckBoxCellPaintingColored(this DataGridView dgv,
		                                                   DataGridViewCellPaintingEventArgs e,
		                                                   string columnName, Color markerColor, string text) {
			// Check box at the left edge with a coloured fill and a caption to its right, both
			// shown only when the formatted value is true; a false value shows just the empty box.
			if (e.RowIndex >= 0)
			{
				Color backColor = e.CellStyle.BackColor;
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : backColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					Rectangle R = new Rectangle(e.CellBounds.X + 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					Rectangle C = new Rectangle(e.CellBounds.X + 2 + 2,
					                            e.CellBounds.Y + (height - boxSize) / 2 + 2,
					                            boxSize - 3, boxSize - 3);
					bool checkValue = e.FormattedValue.AspToBoolean();
					if (checkValue) {
						e.Graphics.FillRectangle(markerColor.EpH_BrushFromColor(), C);
					}
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);
					// tekst boks
					if (checkValue) {
						// The caption starts 13 pixels from the cell's left edge and is 12 pixels
						// narrower than the cell, the same layout as the colour-mark painter.
						Rectangle tekstRectangle = new Rectangle(e.CellBounds.X + boxSize + 3,
						                                         e.CellBounds.Y,
						                                         e.CellBounds.Width - (boxSize + 2),
						                                         e.CellBounds.Height);
						e.Graphics.EpH_DrawText(text.ToString(), e.CellStyle.Font,
						                        tekstRectangle, EpAplUtilities.ASP_COLORTABLE.Text,
						                        TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
					}
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Colours a text column and lets PaintContent draw the value: with fullColor the given
		/// colour is used as is, otherwise alternating rows get a lighter or lightest shade of it.
		/// The current row always takes the selection colour.
		/// </summary>
		public static void EpH_TextBoxCellPaintingColored(this DataGridView dgv,
		                                                  DataGridViewCellPaintingEventArgs e,
		                                                  string columnName, Color backColor, bool fullColor) {
			if (e.RowIndex >= 0)
			{
				var cell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
				Color cellBackColor = Color.Transparent;
				SolidBrush cellBackground = new SolidBrush(Color.Transparent);
				// Full colour keeps the exact shade; the row holding the current cell still
				// switches to the selection back colour.
				if (fullColor) {
					cellBackColor = backColor;
					cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : cellBackColor);
				} else {
					// The shaded mode lightens twice: even rows get LightLight of
					// Light(backColor), odd rows Light of Light(backColor).
					cellBackColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(ControlPaint.Light(backColor)) : ControlPaint.Light(ControlPaint.Light(backColor));
					cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : cellBackColor);
				}
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
					// PaintContent is called with the full cell bounds, after background and
					// lines, so the grid's own text is drawn on top of them.
					e.PaintContent(e.CellBounds);
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Same as EpH_TextBoxCellPaintingColored, plus the top-left triangle and tooltip for text
		/// wider than its column, as in EpH_CustomPaintCellToolTipMark.
		/// </summary>
		public static void EpH_TextBoxCellPaintingColoredWithToolTipMarker(this DataGridView dgv,
		                                                                   DataGridViewCellPaintingEventArgs e,
		                                                                   string columnName, Color backColor, bool fullColor,
		                                                                   Color toolTipMarkerColor) {
			if (e.RowIndex >= 0)
			{
				var cell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
				Color cellBackColor = Color.Transparent;
				SolidBrush cellBackground = new SolidBrush(Color.Transparent);
				if (fullColor) {
					cellBackColor = backColor;
					cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : cellBackColor);
				} else {
					cellBackColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(ControlPaint.Light(backColor)) : ControlPaint.Light(ControlPaint.Light(backColor));
					cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : cellBackColor);
				}
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
					e.PaintContent(e.CellBounds);
					// Only a null value skips the measurement; DBNull turns into an empty string,
					// which never overflows.
					if (cell.Value != null && TextRenderer.MeasureText(cell.Value.ToString(), cell.Style.Font ?? dgv.Font).Width > cell.OwningColumn.Width)
					{
						cell.ToolTipText = EpCoreMethodes.EpH_GetTekstLekseme(19071);
						using (SolidBrush b = new SolidBrush(toolTipMarkerColor)) {
							Point[] ToolTipMarkerPoints =
								new[] { new Point(e.CellBounds.Left, e.CellBounds.Top + 7), new Point(e.CellBounds.Left, e.CellBounds.Top), new Point(e.CellBounds.Left + 7, e.CellBounds.Top) };
							e.Graphics.FillPolygon(b, ToolTipMarkerPoints);
						}
					}
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Image check-box painter on a doubly lightened striped background: a 10-pixel box in
		/// every cell and the image over it when the formatted value is true.
		/// </summary>
		public static void EpH_CheckBoxCellPaintingImageColored(this DataGridView dgv,
		                                                        DataGridViewCellPaintingEventArgs e,
		                                                        string columnName, Image image, Color backColor) {
			if (e.RowIndex >= 0)
			{
				Color cellBackColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(ControlPaint.Light(backColor)) : ControlPaint.Light(ControlPaint.Light(backColor));
				SolidBrush cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ?
				                                           e.CellStyle.SelectionBackColor : cellBackColor);
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);

					// get current value
					bool currentValue = dgv.Rows[e.RowIndex].Cells[columnName].Value.AspToBoolean();

					// box coordinates
					int height = e.CellBounds.Height;
					int boxSize = 10;
					int width = e.CellBounds.Width;
					Rectangle R = new Rectangle(e.CellBounds.X + (width - boxSize) / 2,
					                            e.CellBounds.Y + (height - boxSize) / 2,
					                            boxSize, boxSize);
					bool checkValue = e.FormattedValue.AspToBoolean();
					e.Graphics.DrawRectangle(dgv.GridColor.EpH_PenFromColor(), R);
					if (checkValue) {
						Rectangle C = new Rectangle(e.CellBounds.X + (width - boxSize) / 2 - 3,
						                            e.CellBounds.Y,
						                            e.CellBounds.Height - 1,
						                            e.CellBounds.Height - 1);
						e.Graphics.DrawImage(image, C);
					}

					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Draws a combo-box-like cell with no column-name test: striped background, arrow square
		/// at the right, single-line text and thin grid lines. Any failure sets Handled false so
		/// the grid paints the cell itself.
		/// </summary>
		public static void EpH_ComboBoxCellPaintingColored(this DataGridView dgv,
		                                                   DataGridViewCellPaintingEventArgs e,
		                                                   Color backColor, DataGridViewColumn column) {
			if (dgv != null) {
				try {
					Rectangle cellBounds = e.CellBounds;
					string cellText = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].FormattedValue.ToString();
					// Bounds shrink by one pixel so the lines drawn at Right and Bottom fall
					// inside the cell.
					cellBounds.Height -= 1;
					cellBounds.Width -= 1;
					Color cellBackColor = Color.Transparent;
					SolidBrush cellBackground = new SolidBrush(Color.Transparent);
					cellBackColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(ControlPaint.Light(backColor)) : ControlPaint.Light(ControlPaint.Light(backColor));
					using (SolidBrush b = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : cellBackColor)) {
						// On the current row the brush switches to the grid's default
						// SelectionBackColor, overriding the cell style's selection colour chosen
						// above.
						if (e.RowIndex == dgv.CurrentRow.Index) {
							b.Color = dgv.DefaultCellStyle.SelectionBackColor;
						}
						e.Graphics.FillRectangle(b, cellBounds);
						// strelica
						Rectangle arrowRectangle = new Rectangle(cellBounds.Right - cellBounds.Height, cellBounds.Top, cellBounds.Height, cellBounds.Height);
						// The arrow occupies a square as wide as the cell is tall at the right
						// end, and the text gets the remaining width: a 100x21 cell leaves 79
						// pixels.
						e.Graphics.EpH_ComboBoxCellDrawTriangle(arrowRectangle);
						// tekst boks
						Rectangle tekstRectangle = new Rectangle(cellBounds.Left, cellBounds.Top, cellBounds.Width - cellBounds.Height, cellBounds.Height);
						e.Graphics.EpH_DrawText(cellText.ToString(), dgv.DefaultCellStyle.Font,
						                        tekstRectangle, EpAplUtilities.ASP_COLORTABLE.Text,
						                        TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
						using (Pen p = dgv.GridColor.EpH_PenFromColor()) {
							// A pen width below one pixel is drawn by GDI+ as the thinnest visible
							// line.
							p.Width = 0.25f;
							e.Graphics.DrawLine(p, new Point(cellBounds.X, cellBounds.Bottom), new Point(cellBounds.Right, cellBounds.Bottom));
							e.Graphics.DrawLine(p, new Point(cellBounds.Right, cellBounds.Top), new Point(cellBounds.Right, cellBounds.Bottom));
							try {
								// Only cells of the column shown first at the left edge draw a
								// left line, because no cell to their left supplies one; a grid
								// with no displayed cell throws and the line is skipped.
								if (dgv.FirstDisplayedCell.OwningColumn.Equals(column)) {
									e.Graphics.DrawLine(p, new Point(cellBounds.X, cellBounds.Y), new Point(cellBounds.X, cellBounds.Bottom));
								}
							} catch {
							}
						}
					}
					e.Handled = true;
				} catch {
					// Handled false on any failure makes the grid paint the cell itself after
					// whatever was already drawn.
					e.Handled = false;
				}
			} else {
				e.Handled = false;
			}
		}

		/// <summary>
		/// Combo-style painter that tests the column name: unlike the text-box variant, fullColor
		/// keeps the given colour even on the current row, and only the shaded mode switches to the
		/// selection colour.
		/// </summary>
		public static void EpH_ComboBoxCellPaintingColored(this DataGridView dgv,
		                                                   DataGridViewCellPaintingEventArgs e,
		                                                   string columnName, Color backColor, bool fullColor) {
			if (e.RowIndex >= 0)
			{
				var cell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
				Color cellBackColor = Color.Transparent;
				SolidBrush cellBackground = new SolidBrush(Color.Transparent);
				string cellText = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].FormattedValue.ToString();
				// FormattedValue is read before the column test, for every cell of the grid, so a
				// cell with no formatted value throws even outside the named column.
				if (fullColor) {
					cellBackColor = backColor;
					cellBackground = new SolidBrush(backColor);
				} else {
					cellBackColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(ControlPaint.Light(backColor)) : ControlPaint.Light(ControlPaint.Light(backColor));
					cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : cellBackColor);
				}
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
					// strelica
					Rectangle arrowRectangle = new Rectangle(e.CellBounds.Right - e.CellBounds.Height, e.CellBounds.Top, e.CellBounds.Height, e.CellBounds.Height);
					e.Graphics.EpH_ComboBoxCellDrawTriangle(arrowRectangle);
					// tekst boks
					Rectangle tekstRectangle = new Rectangle(e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Width - e.CellBounds.Height, e.CellBounds.Height);
					e.Graphics.EpH_DrawText(cellText.ToString(), dgv.DefaultCellStyle.Font,
					                        tekstRectangle, EpAplUtilities.ASP_COLORTABLE.Text,
					                        TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Colours a column like EpH_TextBoxCellPaintingColored, lets the grid paint the content,
		/// then draws a 15-pixel image centred over it in every cell.
		/// </summary>
		public static void EpH_CellPaintingImageTextBoxColored(this DataGridView dgv,
		                                                       DataGridViewCellPaintingEventArgs e,
		                                                       string columnName, Image image, Color backColor, bool fullColor) {
			if (e.RowIndex >= 0)
			{
				var cell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
				Color cellBackColor = Color.Transparent;
				SolidBrush cellBackground = new SolidBrush(Color.Transparent);
				if (fullColor) {
					cellBackColor = backColor;
					cellBackground = new SolidBrush(backColor);
				} else {
					cellBackColor = e.RowIndex % 2 == 0 ? ControlPaint.LightLight(ControlPaint.Light(backColor)) : ControlPaint.Light(ControlPaint.Light(backColor));
					cellBackground = new SolidBrush(e.RowIndex == dgv.CurrentRow.Index ? e.CellStyle.SelectionBackColor : cellBackColor);
				}
				if (dgv.Columns[e.ColumnIndex].Name == columnName) {
					e.Graphics.FillRectangle(cellBackground, e.CellBounds);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
					e.Graphics.DrawLine(dgv.GridColor.EpH_PenFromColor(),
					                    e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
					e.PaintContent(e.CellBounds);

					// slika u sredini celije
					int imageSize = 15;
					Rectangle bounds = e.CellBounds;
					// Integer centring: a 60x22 cell gives the image square (X+22, Y+3, 15, 15).
					int imageX = bounds.X + (bounds.Width - imageSize) / 2;
					int imageY = bounds.Y + (bounds.Height - imageSize) / 2;
					Rectangle imageRectangle = new Rectangle(imageX, imageY, imageSize, imageSize);
					e.Graphics.DrawImage(image, imageRectangle);
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Builds a new, unbound grid with copies of the source's columns and, when asked, its rows
		/// with their cell values; the clone has no DataSource and is not placed on any form.
		/// </summary>
		public static DataGridView EpH_CloneDataGrid(this DataGridView mainDataGridView, bool cloneRows) {
			DataGridView clonedDataGridView = new DataGridView();
			clonedDataGridView.AllowUserToAddRows = false;
			if (clonedDataGridView.Columns.Count == 0) {
				foreach (DataGridViewColumn column in mainDataGridView.Columns) {
					// DataGridViewColumn.Clone copies the column's settings, not any cell values.
					clonedDataGridView.Columns.Add(column.Clone() as DataGridViewColumn);
				}
			}
			if (cloneRows) {
				clonedDataGridView.AllowUserToAddRows = true;
				DataGridViewRow clonedRow = new DataGridViewRow();
				for (int i = 0; i < mainDataGridView.Rows.Count; i++) {
					// Row.Clone copies row settings but not values, so each value is copied cell
					// by cell by position.
					clonedRow = (DataGridViewRow)mainDataGridView.Rows[i].Clone();
					int cellIndex = 0;
					foreach (DataGridViewCell cell in mainDataGridView.Rows[i].Cells) {
						// Values are copied as references: mutable objects held in cells are
						// shared between both grids.
						clonedRow.Cells[cellIndex].Value = cell.Value;
						cellIndex++;
					}
					clonedDataGridView.Rows.Add(clonedRow);
				}
				clonedDataGridView.AllowUserToAddRows = false;
			}
			clonedDataGridView.Refresh();
			return clonedDataGridView;
		}
		
		/// <summary>
		/// Makes a row current and scrolls it into view, ignoring null grids, missing or
		/// out-of-range indexes and empty grids; a bad column index falls back to the first visible
		/// column or to column 0.
		/// </summary>
		public static void EpH_DGV_ScrollToRow(this DataGridView dgv, int? rowIndex, int? columnIndex) {
			if (dgv == null) return;
			if (!rowIndex.HasValue) return;
			if (dgv.Rows.Count == 0) return;

			int rIndex = rowIndex.Value;
			if (rIndex < 0 || rIndex >= dgv.Rows.Count) return;

			int cIndex;
			// A column index is used only when it lies within the Columns collection.
			if (columnIndex.HasValue && columnIndex.Value >= 0 && columnIndex.Value < dgv.Columns.Count) {
				cIndex = columnIndex.Value;
			} else {
				var firstVisible = dgv.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Visible);
				cIndex = firstVisible != null ? firstVisible.Index : 0;
			}

			// The placeholder row for new entries is swapped for the last real row: 5 rows with
			// the new row at 4 give 3. With only the placeholder, Math.Max keeps 0, which is the
			// new row itself.
			if (dgv.AllowUserToAddRows && rIndex == dgv.NewRowIndex) {
				rIndex = Math.Max(0, dgv.Rows.Count - 2);
			}

			try {
				// The new row is never made current; scrolling and selection below still run for
				// it.
				if (!dgv.Rows[rIndex].IsNewRow && cIndex >= 0 && cIndex < dgv.Columns.Count)
					dgv.CurrentCell = dgv.Rows[rIndex].Cells[cIndex];
			} catch {
			}

			// prikaži red
			Action scrollAction = () =>
			{
				try {
					dgv.FirstDisplayedScrollingRowIndex = rIndex;
					dgv.ClearSelection();
					dgv.Rows[rIndex].Selected = true;
				} catch {
				}
			};

			// Scrolling needs a handle and a laid-out grid, so it runs at once only when rows are
			// already displayed; otherwise it is queued with BeginInvoke to run after the message
			// loop has processed layout.
			if (dgv.IsHandleCreated && dgv.DisplayedRowCount(false) > 0) {
				scrollAction();
			} else {
				try {
					// BeginInvoke throws when the grid has no window handle yet; the catch then
					// tries the scroll directly, whose own errors are swallowed.
					dgv.BeginInvoke(new MethodInvoker(() => { scrollAction(); }));
				} catch {
					scrollAction();
				}
			}
		}

		/// <summary>
		/// Validate a single cell (delegate supplied by caller that tests binding item for current cell)
		/// </summary>
		public static bool EpH_DGV_ValidateCellOnly(this DataGridView dgv, DataGridViewCell cell, BindingSource bs, EpH_DGV_SingleCellValidation func)
		{
			// Null arguments count as valid and return true; an exception from the delegate counts
			// as invalid and returns false.
			if (dgv == null || cell == null || bs == null || func == null) return true;
			try {
				return func(cell, bs);
			} catch {
				return false;
			}
		}

		public delegate bool EpH_DGV_SingleCellValidation(DataGridViewCell cell, BindingSource bs);


		/// <summary>
		/// Preserve current grid position before performing function that causes filtering/sorting/unsorting,
		/// perform function then restore position asynchronously. Returns the boolean result from the function.
		/// </summary>
		public static bool EpH_DGV_PreserveCellEdit(this DataGridView dgv, DataGridViewCell cell, BindingSource bs, EpH_DGV_PreserveCellEditFunc func)
		{
			// Runs func and then restores the current cell position and scroll offset by index
			// once queued messages are processed. Indexes, not records, are restored, so after a
			// sort or filter the same position may hold a different row; null arguments skip func
			// and return true.
			if (dgv == null || cell == null || bs == null || func == null) return true;

			int rowIndex = -1;
			int colIndex = -1;
			int firstDisplayed = -1;

			if (dgv.CurrentCell != null) {
				rowIndex = dgv.CurrentCell.RowIndex;
				colIndex = dgv.CurrentCell.ColumnIndex;
			}
			// FirstDisplayedScrollingRowIndex is read in its own try so a grid that cannot report
			// it still runs func, and the scroll offset is then not restored.
			try { firstDisplayed = dgv.FirstDisplayedScrollingRowIndex; } catch { firstDisplayed = -1; }

			// func runs synchronously; its result is returned before the queued restore has run.
			bool ok = func(cell, bs);

			// restore after UI stabilizes
			dgv.BeginInvoke(new MethodInvoker(() =>
			                                  {
			                                  	try {
			                                  		// Each index is checked against the row and column
			                                  		// counts at restore time, so a position that no
			                                  		// longer exists is skipped instead of throwing.
			                                  		if (rowIndex >= 0 && rowIndex < dgv.Rows.Count && colIndex >= 0 && colIndex < dgv.Columns.Count)
			                                  			dgv.CurrentCell = dgv.Rows[rowIndex].Cells[colIndex];
			                                  		if (firstDisplayed >= 0 && firstDisplayed < dgv.Rows.Count)
			                                  			dgv.FirstDisplayedScrollingRowIndex = firstDisplayed;
			                                  	} catch { }
			                                  }));

			// BeginInvoke needs the grid's handle, so this method must run after the grid is
			// created.
			return ok;
		}

		public delegate bool EpH_DGV_PreserveCellEditFunc(DataGridViewCell cell, BindingSource bs);

		/// <summary>
		/// Preserves grid current cell and first displayed row around arbitrary action (e.g., sort, filter).
		/// Ensures position is restored asynchronously on UI thread once layout stabilizes.
		/// </summary>
		public static void EpH_DGV_PreserveGridState(this DataGridView dgv, EpH_DGV_PreserveAction action)
		{
			// Same capture-run-restore pattern as EpH_DGV_PreserveCellEdit for a plain action,
			// with everything in one try: if the action throws, no restore is queued and the
			// exception is swallowed.
			if (dgv == null || action == null) return;

			int rowIndex = -1;
			int colIndex = -1;
			int firstDisplayed = -1;

			try {
				if (dgv.CurrentCell != null) {
					rowIndex = dgv.CurrentCell.RowIndex;
					colIndex = dgv.CurrentCell.ColumnIndex;
				}

				try { firstDisplayed = dgv.FirstDisplayedScrollingRowIndex; } catch { firstDisplayed = -1; }

				// The action runs synchronously on the calling thread; the mark helpers suspend
				// and resume binding inside it.
				action();

				// The restore is queued so it runs after the grid has processed the list changes
				// and re-laid out its rows.
				dgv.BeginInvoke(new MethodInvoker(() =>
				                                  {
				                                  	try {
				                                  		if (rowIndex >= 0 && rowIndex < dgv.Rows.Count && colIndex >= 0 && colIndex < dgv.Columns.Count)
				                                  			dgv.CurrentCell = dgv.Rows[rowIndex].Cells[colIndex];

				                                  		if (firstDisplayed >= 0 && firstDisplayed < dgv.Rows.Count)
				                                  			dgv.FirstDisplayedScrollingRowIndex = firstDisplayed;
				                                  	} catch { }
				                                  }));
			} catch {
				// swallow - nije kritično
			}
		}

		public delegate void EpH_DGV_PreserveAction();


		/// <summary>
		/// Finds the DataTable behind a BindingSource: a DataTable directly, a DataView's table, or
		/// a table of a DataSet; anything else, including a BindingSource bound to another
		/// BindingSource, gives null. The whole table is returned, without the BindingSource's
		/// filter or sort.
		/// </summary>
		public static DataTable EpH_GetDataTableFromBindingSource(BindingSource bs)
        {
            // A null BindingSource or a null DataSource both return null.
            if (bs?.DataSource == null)
            {
                return null;
            }
            // Ako je BindingSource bindan na DataTable
            if (bs.DataSource is DataTable)
            {
                var dataTable = bs.DataSource as DataTable;
                if (dataTable != null) return dataTable;
            }

            // Ako je BindingSource bindan na DataView
            if (bs.DataSource is DataView)
            {
                var dataView = bs.DataSource as DataView;
                if (dataView != null)
                {
                    return dataView.Table;
                }
            }

            // Ako je BindingSource bindan na DataSet
            if (bs.DataSource is DataSet)
            {
                var dataSet = bs.DataSource as DataSet;
                // A DataSet uses the table named by DataMember when it exists; a missing or
                // unknown name falls back to the first table.
                if (dataSet != null && !string.IsNullOrEmpty(bs.DataMember))
                {
                    if (dataSet.Tables.Contains(bs.DataMember))
                    {
                        return dataSet.Tables[bs.DataMember];
                    }
                }

                // Default na prvi table u setu
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    // An empty DataSet gives null.
                    return dataSet.Tables[0];
                }
            }

            return null;
        }
		
		/// <summary>
		/// Ekstraktuje DataTable iz DataSource svojstva DataGridView-a
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <returns>DataTable ili null</returns>
		public static DataTable EpH_GetDataTableFromDataSource(DataGridView dgv)
		{
			// Finds the DataTable behind a grid's DataSource: DataTable, DataView, DataSet
			// (DataMember table or first table) or BindingSource, which is resolved by
			// EpH_GetDataTableFromBindingSource. Other sources give null.
			if (dgv == null)
			{
				return null;
			}
            var dsource = dgv.DataSource;
            if (dsource == null)
            {
                return null;
            }
            // Direktno dodeljen DataTable
            if (dsource is DataTable)
            {
				var dataTable = dsource as DataTable;
				if (dataTable != null) {
					return dataTable;
				}
            }

            // Direktno dodeljen DataView
            if (dsource is DataView)
            {
                var dataView = dsource as DataView;
                if (dataView != null)
                {
                    return dataView.Table;
                }
            }

            // Ako je dodeljen DataSet
            if (dsource is DataSet)
            {
                var dataSet = dsource as DataSet;
                if (dataSet != null)
                {
                    // Ako postoji DataMember, pokušaj da ga nađeš
                    
                    if (dataSet.Tables.Count > 0)
                    {
                        // DataMember must be an exact table name; any other value, such as a
                        // relation path, falls back to the first table.
                        if (!string.IsNullOrEmpty(dgv.DataMember) && dataSet.Tables.Contains(dgv.DataMember))
                        {
                            return dataSet.Tables[dgv.DataMember];
                        }
                        // Inače vrati prvu Table
                        return dataSet.Tables[0];
                    }
                }
            }

            // Ako je BindingSource
            if (dsource is BindingSource)
            {
                var bs = dsource as BindingSource;
                if (bs != null)
                {
                    // Only the BindingSource's own DataSource is looked at; a chain of
                    // BindingSources ends here with null.
                    return EpH_GetDataTableFromBindingSource(bs);
                }
            }

            return null;
		}
		
		
		
		/// <summary>
		/// Dobija DataView iz DataGridView-a (koristi List ako je BindingSource, inače Table.DefaultView)
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <returns>DataView ili null</returns>
		public static DataView EpH_GetGridView(DataGridView dgv)
		{
			// Returns the DataView whose rows the grid shows, so its filter and sort match the
			// grid's rows: a BindingSource's List when it is a DataView, then a DataView set as
			// DataSource, then the table's DefaultView.
			if (dgv == null) return null;

			DataTable dataTable = EpH_GetDataTableFromDataSource(dgv);
			if (dataTable == null) return null;

			// A BindingSource over a DataTable or DataView exposes a DataView as its List, which
			// carries the BindingSource's Filter and Sort.
			var bs = dgv.DataSource as BindingSource;
			if (bs != null) {
				var dataView = bs.List as DataView;
				if (dataView != null) return dataView;
			}

			if (dgv.DataSource is DataView) {
				return dgv.DataSource as DataView;
			}

			// For a DataTable or DataSet source, DefaultView is what the grid shows when bound
			// directly to the table.
			return dataTable.DefaultView;
		}
		
		/// <summary>
		/// Mapira .NET struktura na EpDataTypes enum
		/// </summary>
		/// <param name="type">.NET System.Type</param>
		/// <returns>EpDataTypes enum vrednost</returns>
		public static EpDataTypes EpH_GetEpDataType(this Type type)
		{
			// Maps a CLR type to an EpDataTypes value, unwrapping Nullable first, so int? gives
			// Int32; null gives None.
			if (type == null) return EpDataTypes.None;

			// Handle Nullable types
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
			{
				// Nullable.GetUnderlyingType turns Nullable<Int32> into Int32, so nullable columns
				// map like their plain types.
				type = Nullable.GetUnderlyingType(type);
			}

			// Integer types
			if (type == typeof(Int16))
				return EpDataTypes.Int16;
			if (type == typeof(Int32))
				return EpDataTypes.Int32;
			if (type == typeof(Int64))
				return EpDataTypes.Int64;

			// Decimal type
			if (type == typeof(Decimal))
				return EpDataTypes.Decimal;

			// Byte
			if (type == typeof(Byte))
				return EpDataTypes.Byte;

			// DateTime
			if (type == typeof(DateTime))
				return EpDataTypes.Date;

			// String
			if (type == typeof(string))
				return EpDataTypes.Text;

			// TimeSpan
			if (type == typeof(TimeSpan))
				return EpDataTypes.TimeDuration;

			// Boolean
			if (type == typeof(Boolean))
				return EpDataTypes.None; // Nema DbaType za bool

			// Boolean and every type not listed, such as Double or Guid, map to None.
			return EpDataTypes.None;
		}
		
		/// <summary>
		/// Selektuje sve redove u DataGridView-u (postavlja oznaciDataPropertyName kolona na true)
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		public static void EpH_SelectAll(this DataGridView dgv, string oznaciDataPropertyName)
		{
			// Sets the mark column to true on every row the grid's view shows, inside
			// EpH_DGV_PreserveGridState so position and scroll are restored afterwards. A grid
			// column must have the mark column as DataPropertyName, because the final invalidate
			// reads its Index.
			if (dgv == null)
			{
				return;
			}
           
			DataTable dt = EpH_GetDataTableFromDataSource(dgv);
			if (dt == null)
			{
				return;
			}

			var bs = dgv.DataSource as BindingSource;
			// The DataView comes from EpH_GetGridView, so only rows passing the view's filter are
			// marked; filtered-out rows keep their value.
			var dv = EpH_GetGridView(dgv);
			if (dv == null)
			{
				return;
			}

			// The edit runs as the preserve action; an exception inside it is swallowed by that
			// method, with the finally block still restoring binding first.
			EpH_DGV_PreserveGridState(dgv, () =>
			{
				// Suspend binding and list events to avoid BindingSource resorting on each change. Also
				// use DataTable.BeginLoadData/EndLoadData to group updates.
				if (bs != null)
				{
					bs.SuspendBinding();
					bs.RaiseListChangedEvents = false;
				}

				dt.BeginLoadData();
				try
				{
					// Each assignment goes through the DataRowView, writing into the row's current
					// version of the underlying DataTable.
					foreach (DataRowView row in dv)
					{
						row[oznaciDataPropertyName] = true;
					}
				}
				finally
				{
					// EndLoadData and ResumeBinding run even after a failed assignment, so the
					// table and BindingSource never stay suspended.
					dt.EndLoadData();
					if (bs != null)
					{
						bs.RaiseListChangedEvents = true;
						bs.ResumeBinding();
					}
				}
			});
			
			// Invalidates just the mark column so the changed values repaint; a missing grid
			// column makes the lookup return null and this line throws outside any try.
			dgv.InvalidateColumn(dgv.EpH_GetColumnByDataPropertyName(oznaciDataPropertyName).Index);
		}
		
		/// <summary>
		/// Deselektuje sve redove u DataGridView-u (postavlja oznaciDataPropertyName kolona na false)
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		public static void EpH_UnselectAll(this DataGridView dgv, string oznaciDataPropertyName)
		{
			// Mirror of EpH_SelectAll that writes false to the mark column on every row of the
			// grid's view, with the same suspension, restore and invalidate steps.
			if (dgv == null)
			{
				return;
			}
           
			DataTable dt = EpH_GetDataTableFromDataSource(dgv);
			if (dt == null)
			{
				return;
			}

			var bs = dgv.DataSource as BindingSource;
			var dv = EpH_GetGridView(dgv);
			if (dv == null)
			{
				return;
			}

			EpH_DGV_PreserveGridState(dgv, () =>
			{
				if (bs != null)
				{
					bs.SuspendBinding();
					bs.RaiseListChangedEvents = false;
				}

				dt.BeginLoadData();
				try
				{
					foreach (DataRowView row in dv)
					{
						row[oznaciDataPropertyName] = false;
					}
				}
				finally
				{
					dt.EndLoadData();
					if (bs != null)
					{
						bs.RaiseListChangedEvents = true;
						bs.ResumeBinding();
					}
				}
			});
			
			dgv.InvalidateColumn(dgv.EpH_GetColumnByDataPropertyName(oznaciDataPropertyName).Index);
		}
		
		/// <summary>
		/// Toggle selekciju za sve redove koji dele isti ID kao trenutni red
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="rowIndex">Index trenutnog reda</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		/// <param name="ID_DataPropertyName">Naziv kolone za grupovanje</param>
		public static void EpH_ToggleCurrent(this DataGridView dgv, int rowIndex, string oznaciDataPropertyName, string ID_DataPropertyName)
		{
			// Flips the mark on every view row whose ID matches the ID shown in the given grid
			// row, so all rows sharing an ID change together; indexes outside the grid's rows are
			// ignored.
			if (dgv == null || rowIndex < 0 || rowIndex >= dgv.Rows.Count)
			{
				return;
			}

			// The view and its table come from EpH_GetGridView, so rows hidden by the filter are
			// not toggled.
			DataView dv = EpH_GetGridView(dgv);
			if (dv == null)
			{
				return;
			}

			DataTable dt = dv.Table;
			var bs = dgv.DataSource as BindingSource;

			EpH_DGV_PreserveGridState(dgv, () =>
			{
				if (bs != null)
				{
					bs.SuspendBinding();
					bs.RaiseListChangedEvents = false;
				}

				dt.BeginLoadData();
				try
				{
					// The current ID is the grid cell's FormattedValue, the display text, while
					// each row's ID is its raw value; both are compared as text. A missing ID
					// column throws here, and the preserve wrapper swallows it.
					object currentID = dgv.Rows[rowIndex].Cells[dgv.EpH_GetColumnByDataPropertyName(ID_DataPropertyName).Name].FormattedValue;
					foreach (DataRowView row in dv)
					{
						object rowID = row[ID_DataPropertyName];
						// Both sides are trimmed and upper-cased, so " a1" and "A1" match; null on
						// either side compares as an empty string.
						if ((rowID ?? "").ToString().Trim().ToUpper() == (currentID ?? "").ToString().Trim().ToUpper())
						{
							bool currentValue = AspExt.AspToBoolean(row[oznaciDataPropertyName]);
							row[oznaciDataPropertyName] = !currentValue;
						}
					}
				}
				finally
				{
					dt.EndLoadData();
					if (bs != null)
					{
						bs.RaiseListChangedEvents = true;
						bs.ResumeBinding();
					}
				}
			});
			
			dgv.InvalidateColumn(dgv.EpH_GetColumnByDataPropertyName(oznaciDataPropertyName).Index);
		}
		
		/// <summary>
		/// Selektuje sve redove koji zadovoljavaju filter
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		/// <param name="filterDataPropertyName">Naziv kolone za filter</param>
		/// <param name="filterValue">Vrednost filtra</param>
		public static void EpH_SelectAll(this DataGridView dgv, string oznaciDataPropertyName, string filterDataPropertyName, bool filterValue)
		{
			// Marks only rows whose filter column holds a non-null value that AspToBoolean turns
			// into filterValue; other rows keep their mark.
			EpH_SelectAll(dgv, oznaciDataPropertyName, row =>
			{
				object rowFilterValue = row[filterDataPropertyName];
				// null and DBNull are never treated as matching, even when filterValue is false.
				return rowFilterValue != null && rowFilterValue != DBNull.Value && AspExt.AspToBoolean(rowFilterValue) == filterValue;
			});
		}
		
		/// <summary>
		/// Selektuje sve redove koji zadovoljavaju custom predikat
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		/// <param name="filter">Funkcija koja vraća true za redove koji se trebaju selektovati</param>
		public static void EpH_SelectAll(this DataGridView dgv, string oznaciDataPropertyName, Predicate<DataRowView> filter)
		{
			// Marks every view row for which the predicate returns true, through the same suspend,
			// assign, resume and invalidate steps as EpH_SelectAll; a null predicate does nothing.
			if (dgv == null || filter == null)
			{
				return;
			}
           
			DataTable dt = EpH_GetDataTableFromDataSource(dgv);
			if (dt == null)
			{
				return;
			}

			var bs = dgv.DataSource as BindingSource;
			var dv = EpH_GetGridView(dgv);
			if (dv == null)
			{
				return;
			}

			EpH_DGV_PreserveGridState(dgv, () =>
			{
				if (bs != null)
				{
					bs.SuspendBinding();
					bs.RaiseListChangedEvents = false;
				}

				dt.BeginLoadData();
				try
				{
					foreach (DataRowView row in dv)
					{
						// Rows the predicate rejects are left as they are, so marks set earlier
						// survive.
						if (filter(row))
							row[oznaciDataPropertyName] = true;
					}
				}
				finally
				{
					dt.EndLoadData();
					if (bs != null)
					{
						bs.RaiseListChangedEvents = true;
						bs.ResumeBinding();
					}
				}
			});
			
			dgv.InvalidateColumn(dgv.EpH_GetColumnByDataPropertyName(oznaciDataPropertyName).Index);
		}
		
		/// <summary>
		/// Deselektuje sve redove koji zadovoljavaju filter
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		/// <param name="filterDataPropertyName">Naziv kolone za filter</param>
		/// <param name="filterValue">Vrednost filtra</param>
		public static void EpH_UnselectAll(this DataGridView dgv, string oznaciDataPropertyName, string filterDataPropertyName, bool filterValue)
		{
			// Clears the mark on rows whose filter column holds a non-null value that AspToBoolean
			// turns into filterValue.
			EpH_UnselectAll(dgv, oznaciDataPropertyName, row =>
			{
				object rowFilterValue = row[filterDataPropertyName];
				return rowFilterValue != null && rowFilterValue != DBNull.Value && AspExt.AspToBoolean(rowFilterValue) == filterValue;
			});
		}
		
		/// <summary>
		/// Deselektuje sve redove koji zadovoljavaju custom predikat
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		/// <param name="filter">Funkcija koja vraća true za redove koji se trebaju deselektovati</param>
		public static void EpH_UnselectAll(this DataGridView dgv, string oznaciDataPropertyName, Predicate<DataRowView> filter)
		{
			// Clears the mark on every view row the predicate accepts, with the same steps as the
			// predicate overload of EpH_SelectAll.
			if (dgv == null || filter == null)
			{
				return;
			}
            
			DataTable dt = EpH_GetDataTableFromDataSource(dgv);
			if (dt == null)
			{
				return;
			}

			var bs = dgv.DataSource as BindingSource;
			var dv = EpH_GetGridView(dgv);
			if (dv == null)
			{
				return;
			}

			EpH_DGV_PreserveGridState(dgv, () =>
			{
				if (bs != null)
				{
					bs.SuspendBinding();
					bs.RaiseListChangedEvents = false;
				}

				dt.BeginLoadData();
				try
				{
					foreach (DataRowView row in dv)
					{
						if (filter(row))
							row[oznaciDataPropertyName] = false;
					}
				}
				finally
				{
					dt.EndLoadData();
					if (bs != null)
					{
						bs.RaiseListChangedEvents = true;
						bs.ResumeBinding();
					}
				}
			});
			
			dgv.InvalidateColumn(dgv.EpH_GetColumnByDataPropertyName(oznaciDataPropertyName).Index);
		}
		
		/// <summary>
		/// Toggle selekciju za sve redove koji dele isti ID sa filterom
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="rowIndex">Index trenutnog reda</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		/// <param name="ID_DataPropertyName">Naziv kolone za grupovanje</param>
		/// <param name="filterDataPropertyName">Naziv kolone za filter</param>
		/// <param name="filterValue">Vrednost filtra</param>
		public static void EpH_ToggleCurrent(this DataGridView dgv, int rowIndex, string oznaciDataPropertyName, string ID_DataPropertyName, string filterDataPropertyName, bool filterValue)
		{
			// Toggles the first view row sharing the current row's ID, and only when its filter
			// column matches filterValue.
			EpH_ToggleCurrent(dgv, rowIndex, oznaciDataPropertyName, ID_DataPropertyName, row =>
			{
				object rowFilterValue = row[filterDataPropertyName];
				return rowFilterValue != null && rowFilterValue != DBNull.Value && AspExt.AspToBoolean(rowFilterValue) == filterValue;
			});
		}
		
		/// <summary>
		/// Toggle selekciju za prvi red koji deli isti ID i zadovoljava filter
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="rowIndex">Index trenutnog reda</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		/// <param name="ID_DataPropertyName">Naziv kolone za grupovanje</param>
		/// <param name="filter">Funkcija filter</param>
		public static void EpH_ToggleCurrent(this DataGridView dgv, int rowIndex, string oznaciDataPropertyName, string ID_DataPropertyName, Predicate<DataRowView> filter)
		{
			// Unlike the unfiltered EpH_ToggleCurrent, this flips at most one row: the first row
			// in view order sharing the current row's ID, and only if the predicate accepts it.
			if (dgv == null || rowIndex < 0 || rowIndex >= dgv.Rows.Count || filter == null)
			{
				return;
			}

			DataView dv = EpH_GetGridView(dgv);
			if (dv == null)
			{
				return;
			}

			DataTable dt = dv.Table;
			var bs = dgv.DataSource as BindingSource;

			EpH_DGV_PreserveGridState(dgv, () =>
			{
				if (bs != null)
				{
					bs.SuspendBinding();
					bs.RaiseListChangedEvents = false;
				}
				dt.BeginLoadData();
				try
				{
					// Pronađi ID trenutnog reda
					DataRowView currentRow = dv[rowIndex];
					// The current ID is read from the view row at the grid's row index, so grid
					// rows must appear in view order; an index past the view's rows throws and is
					// swallowed by the preserve wrapper.
					object currentID = currentRow[ID_DataPropertyName];

					// Prođi kroz redove i ažuriraj prvi sa istim ID-jem
					foreach (DataRowView row in dv)
					{
						object rowID = row[ID_DataPropertyName];

						// Proveri da li imaju isti ID
						bool sameID = (rowID == null || rowID == DBNull.Value) && (currentID == null || currentID == DBNull.Value);
						// Rows whose IDs are both null or DBNull count as the same; otherwise IDs
						// are compared as trimmed upper-case text, where DBNull turns into an
						// empty string.
						if (!sameID && rowID != null && currentID != null)
						{
							sameID = rowID.ToString().Trim().ToUpper() == currentID.ToString().Trim().ToUpper();
						}

						// The first same-ID row found may lie above the clicked row, since the
						// search starts at the top of the view.
						if (sameID)
						{
							// Proveri filter
							if (filter(row))
							{
								bool currentValue = AspExt.AspToBoolean(row[oznaciDataPropertyName]);
								row[oznaciDataPropertyName] = !currentValue;
							}
							// The loop ends at the first same-ID row even when the filter rejects
							// it, so no later row with that ID is tried.
							break; // Sve redove sa istim ID su istog statusa, pa izađi iz petlje
						}
					}
				}
				finally
				{
					dt.EndLoadData();
					if (bs != null)
					{
						bs.RaiseListChangedEvents = true;
						bs.ResumeBinding();
					}
				}
			});
			
			dgv.InvalidateColumn(dgv.EpH_GetColumnByDataPropertyName(oznaciDataPropertyName).Index);
		}
		
		/// <summary>
		/// Vraća broj redova koji su selektirani
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		/// <returns>Broj selektiranih redova</returns>
		public static int EpH_GetSelectedRowsCount(this DataGridView dgv, string oznaciDataPropertyName)
		{
			// Counts view rows whose mark converts to true; rows hidden by the view's filter are
			// not counted, and a missing mark column throws.
			if (dgv == null)
			{
				return 0;
			}

			DataView dv = EpH_GetGridView(dgv);
			if (dv == null)
			{
				return 0;
			}

			int count = 0;
			// The whole view is walked on each call, so the cost grows with the number of visible
			// rows.
			foreach (DataRowView row in dv)
			{
				if (AspExt.AspToBoolean(row[oznaciDataPropertyName]))
				{
					count++;
				}
			}

			return count;
		}
		
		/// <summary>
		/// Vraća DataTable sa samo selektiranim redovima
		/// </summary>
		/// <param name="dgv">DataGridView</param>
		/// <param name="oznaciDataPropertyName">Naziv kolone koja se ažurira</param>
		/// <returns>DataTable sa selektiranim redovima ili prazna Table ako nema selekcije</returns>
		public static DataTable EpH_GetSelectedRows(this DataGridView dgv, string oznaciDataPropertyName)
		{
			// Returns a new table with the source table's schema holding copies of the marked rows
			// in view order; a null grid or no view gives an empty table without columns.
			if (dgv == null)
			{
				return new DataTable();
			}

			DataView dv = EpH_GetGridView(dgv);
			if (dv == null)
			{
				return new DataTable();
			}

			// Clone copies columns, keys and constraints but no rows, so the result starts empty
			// with the same schema.
			DataTable selected = dv.Table.Clone();

			foreach (DataRowView rowView in dv)
			{
				if (AspExt.AspToBoolean(rowView[oznaciDataPropertyName]))
				{
					// ImportRow copies the row's values and its RowState, so rows still Added or
					// Modified in the source stay that way in the copy.
					selected.ImportRow(rowView.Row);
				}
			}

			return selected;
		}
		
		/// <summary>
		/// Mapira sve redove iz BindingSource-a u destination tabelu sa SVIM redovima bez filtriranja
		/// </summary>
		/// <param name="bs">BindingSource</param>
		/// <param name="destinationTable">Odredišna tabela</param>
		/// <param name="columnMappings">Lista mapiranja kolona</param>
		/// <returns>EpTableColumnMappingResult sa rezultatima</returns>
		public static EpH_TableColumnMappingResult EpH_MapAllRowsFromBindingSource(this BindingSource bs, DataTable destinationTable, List<EpH_TableColumnMapping> columnMappings)
		{
			// Appends every row of the source table's DefaultView to destinationTable through the
			// column mappings, counting processed and skipped rows. The BindingSource's own filter
			// is not applied, only the DefaultView's. Success is set even when every row was
			// skipped, so callers check the counts and messages too.
			EpH_TableColumnMappingResult result = new EpH_TableColumnMappingResult();

			// Validacija
			if (bs == null)
			{
				result.ErrorMessage = "BindingSource je null";
				return result;
			}

			if (destinationTable == null)
			{
				result.ErrorMessage = "Destination tabela je null";
				return result;
			}

			if (columnMappings == null || columnMappings.Count == 0)
			{
				result.ErrorMessage = "Lista mapiranja je prazna";
				return result;
			}

			// Izvuci podatke iz BindingSource-a
			var sourceData = EpH_GetDataTableFromBindingSource(bs);
			// DefaultView is used instead of the BindingSource's List, so a Filter or Sort set on
			// the BindingSource does not limit or order the rows copied here.
			DataView sourceView = sourceData != null ? sourceData.DefaultView : null;

			if (sourceView == null)
			{
				result.ErrorMessage = "Ne mogu da izvučem podatke iz BindingSource-a";
				return result;
			}

			int rowIndex = 0;

			// Procesiraj SVE redove (bez filtriranja)
			foreach (DataRowView sourceRow in sourceView)
			{
				try
				{
					DataRow destinationRow = destinationTable.NewRow();

					// Mapiraj svako polje
					int fieldMapped = EpH_MapRowData(sourceRow, destinationRow, destinationTable, columnMappings, result, rowIndex);

					// A row with no successfully mapped field is never added to the table and
					// counts as skipped.
					if (fieldMapped > 0)
					{
						destinationTable.Rows.Add(destinationRow);
						result.ProcessedRows++;
						result.TotalMappedFields += fieldMapped;
					}
					else
					{
						result.SkippedRows++;
						result.AddError("SKIP_ROW", "Ni jedno polje nije uspešno mapirano", "", rowIndex);
					}
				}
				catch (Exception ex)
				{
					result.SkippedRows++;
					result.AddError("EXCEPTION", $"Greška pri procesiranju reda: {ex.Message}", "", rowIndex);
				}

				rowIndex++;
			}

			// The destination table is filled in place and also returned as ResultTable.
			result.ResultTable = destinationTable;
			result.Success = true;
			return result;
		}
		
		
		/// <summary>
		/// Returns only the mapped table from EpH_GetMappedDataTableFromSelection_Result; on a
		/// failed check that method returns without setting ResultTable, and its messages are lost.
		/// </summary>
		public static DataTable EpH_GetMappedDataTableFromSelection(this DataGridView dgv,
		                                                            string oznaciDataPropertyName,
		                                                            List<EpH_TableColumnMapping> columnMappings,
		                                                            EpH_zzTabele tip)
		{
			EpH_TableColumnMappingResult result = EpH_GetMappedDataTableFromSelection_Result(dgv, oznaciDataPropertyName, columnMappings, tip);
			return result.ResultTable;
		}

		// Convenience overload - returns DataTable only (backwards compatible)
		public static DataTable EpH_GetMappedDataTableFromSelection(this BindingSource bs,
		                                                            string oznaciDataPropertyName,
		                                                            List<EpH_TableColumnMapping> columnMappings,
		                                                            EpH_zzTabele tip)
		{
			// BindingSource form of the table-only overload; the result's counts and messages are
			// dropped.
			EpH_TableColumnMappingResult result = EpH_GetMappedDataTableFromSelection_Result(bs, oznaciDataPropertyName, columnMappings, tip);
			return result.ResultTable;
		}
		
		/// <summary>
		/// Mapira samo SELEKTOVANE redove iz DataGridView-a u destination tabelu
		/// Selektovani redovi su oni gde je oznaciDataPropertyName = true
		/// </summary>
		public static EpH_TableColumnMappingResult EpH_GetMappedDataTableFromSelection_Result(this DataGridView dgv,
                                                                                              string oznaciDataPropertyName,
                                                                                              List<EpH_TableColumnMapping> columnMappings,
                                                                                              EpH_zzTabele tip)
		{
			// Copies only marked rows of the grid's view into a new table chosen by tip. The grid
			// view keeps the BindingSource's filter and sort, unlike the BindingSource overload,
			// which reads DefaultView. Checks run in order and the first failure returns with
			// ErrorMessage set and Success untouched.
			EpH_TableColumnMappingResult result = new EpH_TableColumnMappingResult();

			// Validacija
			if (dgv == null)
			{
				result.ErrorMessage = "DataGridView je null";
				return result;
			}

			if (string.IsNullOrEmpty(oznaciDataPropertyName))
			{
				result.ErrorMessage = "Naziv kolone za selekciju je prazan";
				return result;
			}

			if (columnMappings == null || columnMappings.Count == 0)
			{
				result.ErrorMessage = "Lista mapiranja je prazna";
				return result;
			}

			// Izvuci podatke iz DataGridView-a
			DataView dgv_view = EpH_GetGridView(dgv);

			// A grid with no DataTable behind it has no view to read from.
			if (dgv_view == null)
			{
				result.ErrorMessage = "Ne mogu da izvučem podatke iz DataGridView";
				return result;
			}

			// Kreiraj destination tabelu
			DataTable resultTable = GetTabelaByEnum(tip);
			// An enum value without a table provider yields an empty DataTable, which this check
			// rejects.
			if (resultTable == null || resultTable.Columns.Count == 0)
			{
				result.ErrorMessage = "Ne mogu da kreiram destinacionu tabelu";
				return result;
			}

			// Proveri da li postoji oznacavajuća kolona
			if (!dgv_view.Table.Columns.Contains(oznaciDataPropertyName))
			{
				// A missing mark column is reported once here instead of once per row later.
				result.ErrorMessage = $"Kolona '{oznaciDataPropertyName}' ne postoji u source tabeli";
				return result;
			}

			// Procesiraj SELEKTOVANE redove
			ProcessSelectedRows(dgv_view, resultTable, oznaciDataPropertyName, columnMappings, result);

			result.ResultTable = resultTable;
			result.Success = true;
			return result;
		}

		/// <summary>
		/// Mapira samo SELEKTOVANE redove iz BindingSource-a u destination tabelu
		/// </summary>
		public static EpH_TableColumnMappingResult EpH_GetMappedDataTableFromSelection_Result(this BindingSource bs,
                                                                                              string oznaciDataPropertyName,
                                                                                              List<EpH_TableColumnMapping> columnMappings,
                                                                                              EpH_zzTabele tip)
		{
			// Same steps as the grid overload, but rows come from the table's DefaultView, so the
			// BindingSource's own filter and sort are not applied.
			EpH_TableColumnMappingResult result = new EpH_TableColumnMappingResult();

			// Validacija
			if (bs == null)
			{
				result.ErrorMessage = "BindingSource je null";
				return result;
			}

			if (string.IsNullOrEmpty(oznaciDataPropertyName))
			{
				result.ErrorMessage = "Naziv kolone za selekciju je prazan";
				return result;
			}

			if (columnMappings == null || columnMappings.Count == 0)
			{
				result.ErrorMessage = "Lista mapiranja je prazna";
				return result;
			}

			// Izvuci podatke iz BindingSource-a
			var bsData = EpH_GetDataTableFromBindingSource(bs);
			// A BindingSource whose table cannot be found leaves sourceView null and ends with an
			// error.
			DataView sourceView = bsData != null ? bsData.DefaultView : null;

			if (sourceView == null)
			{
				result.ErrorMessage = "Ne mogu da izvučem podatke iz BindingSource-a";
				return result;
			}

			// Kreiraj destination tabelu
			DataTable resultTable = GetTabelaByEnum(tip);
			if (resultTable == null || resultTable.Columns.Count == 0)
			{
				result.ErrorMessage = "Ne mogu da kreiram destinacionu tabelu";
				return result;
			}

			// Proveri da li postoji oznacavajuća kolona
			if (!sourceView.Table.Columns.Contains(oznaciDataPropertyName))
			{
				result.ErrorMessage = $"Kolona '{oznaciDataPropertyName}' ne postoji u source tabeli";
				return result;
			}

			// Procesiraj SELEKTOVANE redove
			ProcessSelectedRows(sourceView, resultTable, oznaciDataPropertyName, columnMappings, result);

			result.ResultTable = resultTable;
			result.Success = true;
			return result;
		}

		/// <summary>
		/// Procesira samo selektovane redove
		/// </summary>
		private static void ProcessSelectedRows(DataView sourceView,
		                                        DataTable destinationTable,
		                                        string selectionColumn,
		                                        List<EpH_TableColumnMapping> mappings,
		                                        EpH_TableColumnMappingResult result)
		{
			// Walks every row of the view, maps the marked ones into new destination rows, and
			// records counts, warnings and errors in result.
			int rowIndex = 0;

			foreach (DataRowView sourceRow in sourceView)
			{
				try
				{
					// Proveri da li je red selektovan
					bool isSelected = IsRowSelected(sourceRow, selectionColumn);
					// Unmarked rows are skipped silently; they are not counted as skipped rows.
					if (!isSelected)
					{
						// continue bypasses the increment at the loop's end, so it is done here;
						// rowIndex is the row's position in the whole view, so logged row numbers
						// count unmarked rows too.
						rowIndex++;
						continue;
					}

					DataRow destinationRow = destinationTable.NewRow();

					// Mapiraj svako polje
					int fieldMapped = EpH_MapRowData(sourceRow, destinationRow, destinationTable, mappings, result, rowIndex);

					if (fieldMapped > 0)
					{
						destinationTable.Rows.Add(destinationRow);
						result.ProcessedRows++;
						result.TotalMappedFields += fieldMapped;
					}
					else
					{
						result.SkippedRows++;
						result.AddError("SKIP_ROW", "Ni jedno polje nije uspešno mapirano", "", rowIndex);
					}
				}
				catch (Exception ex)
				{
					result.SkippedRows++;
					result.AddError("EXCEPTION", $"Greška pri procesiranju reda: {ex.Message}", "", rowIndex);
				}

				rowIndex++;
			}
		}

		/// <summary>
		/// Proverava da li je red selektovan
		/// </summary>
		private static bool IsRowSelected(DataRowView row, string selectionColumn)
		{
			// A row counts as marked only when the column exists and its value, neither null nor
			// DBNull, converts to true; any exception counts as unmarked.
			try
			{
				if (row == null) return false;
				// Checking the column first avoids an exception on each row when the column is
				// missing.
				if (!row.Row.Table.Columns.Contains(selectionColumn)) return false;

				object value = row[selectionColumn];
				if (value == null || value == DBNull.Value) return false;

				return AspExt.AspToBoolean(value);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Mapira podatke iz source reda na destination red
		/// Vraća broj mapiranih polja
		/// </summary>
		private static int EpH_MapRowData(DataRowView sourceRow,
		                                  DataRow destinationRow,
		                                  DataTable destinationTable,
		                                  List<EpH_TableColumnMapping> mappings,
		                                  EpH_TableColumnMappingResult result,
		                                  int rowIndex)
		{
			// Copies one source row into destinationRow following each mapping and returns how
			// many fields were assigned; bad mappings are skipped with a warning, so one row can
			// be partly mapped.
			int mappedFieldsCount = 0;

			foreach (var mapping in mappings)
			{
				try
				{
					// Validacija mapiranja
					if (mapping == null)
					{
						result.TotalSkippedFields++;
						result.AddWarning("NULL_MAPPING", "Mapping objekat je null", "", rowIndex);
						continue;
					}

					// A mapping with an empty source or destination name is skipped; the warning
					// names whichever of the two is not null.
					if (string.IsNullOrEmpty(mapping.DestinationColumn) || string.IsNullOrEmpty(mapping.SourceColumn))
					{
						result.TotalSkippedFields++;
						result.AddWarning("EMPTY_COLUMN_NAME",
							"Naziv source ili destination kolone je prazan",
							mapping.SourceColumn ?? mapping.DestinationColumn ?? "N/A",
							rowIndex);
						continue;
					}

					// Proveri da li destination kolona postoji
					if (!destinationTable.Columns.Contains(mapping.DestinationColumn))
					{
						result.TotalSkippedFields++;
						result.AddWarning("DEST_COLUMN_MISSING",
							$"Destination kolona '{mapping.DestinationColumn}' ne postoji u tabeli",
							mapping.DestinationColumn,
							rowIndex);
						continue;
					}

					// Proveri da li source kolona postoji
					if (!sourceRow.Row.Table.Columns.Contains(mapping.SourceColumn))
					{
						result.TotalSkippedFields++;
						result.AddWarning("SOURCE_COLUMN_MISSING",
							$"Source kolona '{mapping.SourceColumn}' ne postoji u source podacima",
							mapping.SourceColumn,
							rowIndex);
						continue;
					}

					// Dohvati vrednost i konveruj
					object sourceValue = sourceRow[mapping.SourceColumn];
					// The target type comes from the destination column, so conversion follows the
					// destination schema, not the source.
					Type destColumnType = destinationTable.Columns[mapping.DestinationColumn].DataType;
					// A failed conversion is logged by EpH_ConvertValue and yields DBNull, which
					// is still assigned and counted as mapped.
					object convertedValue = EpH_ConvertValue(sourceValue, destColumnType, mapping.ForceConvert, mapping.SourceColumn, result, rowIndex);

					// Postavi vrednost
					destinationRow[mapping.DestinationColumn] = convertedValue;
					// Only assignments that did not throw are counted; a DBNull or wrongly typed
					// value can still make the assignment throw, which the catch logs.
					mappedFieldsCount++;
				}
				catch (Exception ex)
				{
					// A failed mapping counts as a skipped field but does not stop the other
					// mappings of the same row.
					result.TotalSkippedFields++;
					result.AddError("MAPPING_EXCEPTION",
						$"Greška pri mapiranju: {ex.Message}",
						mapping != null ? mapping.SourceColumn : "N/A",
						rowIndex);
				}
			}

			return mappedFieldsCount;
		}

		/// <summary>
		/// Helper metoda za konverziju vrednosti
		/// </summary>
		private static object EpH_ConvertValue(object sourceValue, Type targetType, bool forceConvert, string columnName, EpH_TableColumnMappingResult result, int rowIndex)
		{
			// Converts a source value for a destination column: null and DBNull become DBNull,
			// identical types pass through unless forceConvert is set, bool becomes 1 or 0 before
			// conversion, and anything else goes to EpH_ConvertForSql.
			try
			{
				if (sourceValue == null || sourceValue == DBNull.Value)
					return DBNull.Value;

				Type sourceType = sourceValue.GetType();

				// Ako nisu prisilne konverzije i tipovi su isti, ne konveruj
				if (!forceConvert && sourceType == targetType)
				{
					// With forceConvert set, even a value of the right type goes through
					// EpH_ConvertForSql.
					return sourceValue;
				}

				// Specijalne konverzije za bool
				if (sourceType == typeof(bool))
				{
					// bool se konvertuje u 1 ili 0
					return EpH_ConvertForSql(((bool)sourceValue) ? 1 : 0, targetType);
				}

				// Generic konverzija koristi EpExtendedMethodes
				return EpH_ConvertForSql(sourceValue, targetType);
			}
			catch (Exception ex)
			{
				// A failed conversion is logged as an error, not a warning, and DBNull is returned
				// so the mapping can still assign a value.
				result.AddError("CONVERSION_FAILED",
					$"Konverzija vrednosti nije uspela: {ex.Message}",
					columnName,
					rowIndex);
				return DBNull.Value;
			}
		}

		/// <summary>
		/// Helper metoda za dobijanje tabele po enum vrednosti
		/// </summary>
		private static DataTable GetTabelaByEnum(EpH_zzTabele tabela)
		{
			// Maps each EpH_zzTabele value, by its integer position, to a function that builds
			// that table; Copy gives each call its own table with the helper table's schema and
			// any rows it already holds.
			Func<DataTable>[] tableProviders = new Func<DataTable>[]
			{
				() => Table_Helper.zzGetTabela0().Copy(),
				() => Table_Helper.zzGetTabela1().Copy(),
				null,
				null,
				() => Table_Helper.zzGetTabela4().Copy(),
				() => Table_Helper.zzGetTabela5().Copy()
			};

			// Positions 2 and 3 have no provider, and values outside the array have none either.
			int index = (int)tabela;
			if (index >= 0 && index < tableProviders.Length && tableProviders[index] != null)
				return tableProviders[index]();

			// The empty fallback table has no columns, so the callers reject it as a missing
			// destination.
			return new DataTable();
		}

		/// <summary>
		/// Helper metoda za konverziju vrednosti u SQL tipove
		/// </summary>
		private static object EpH_ConvertForSql(object value, Type targetType)
		{
			// Dispatches to a typed conversion by destination type; null and DBNull become DBNull.
			if (value == DBNull.Value || value == null)
				return DBNull.Value;

			// A true value arrives here as 1, so an Int16, Int32 or Int64 column receives 1, and a
			// Boolean column receives the result of EpH_AspToBoolean_ForSQL(1).
			if (targetType == typeof(Int16))
				return value.EpH_ToInt16_ForSQL();
			if (targetType == typeof(Int32))
				return value.EpH_ToInt32_ForSQL();
			if (targetType == typeof(Int64))
				return value.EpH_ToInt64_ForSQL();
			if (targetType == typeof(Decimal))
				return value.EpH_ToDecimal_ForSQL();
			if (targetType == typeof(DateTime))
				return value.EpH_ToDateTime_ForSQL();
			if (targetType == typeof(Boolean))
				return value.EpH_AspToBoolean_ForSQL();
			// Strings and every type not listed are returned unchanged and assigned to the column
			// as they are.
			if (targetType == typeof(TimeSpan))
				return value.EpH_ToTimeSpan_ForSQL();

			// String - default
			return value;
		}
		
		// Dodali v3.5.1 -- 18.02.2012
		public static void EpH_TriggerRowFilterChanged(this DataGridView dgv)
		{
			// Forwards to EpH_DGV_Sort_Filter_Component so anything listening there learns that
			// this grid's row filter changed; no state is kept here.
			EpH_DGV_Sort_Filter_Component.OnStaticRowFilterChanged(dgv);
		}

		/// <summary>
		/// Carries the columns and lists that set up master-detail handling for a grid, from
		/// EpH_MasterDetailInitialize to EpH_DGV_Sort_Filter_Component.
		/// </summary>
		public class EpH_MasterDetailInitializeEventArgs : EventArgs
		{
			/// <summary>
			/// Each field backs one property; the properties only get and set it, so null values
			/// pass through unchecked.
			/// </summary>
			EpMasterDetailDGVColumnDataList mASTER_DETAIL_COLUMNS_LIST;

			public EpMasterDetailDGVColumnDataList XMASTER_DETAIL_COLUMNS_LIST {
				get { return mASTER_DETAIL_COLUMNS_LIST; }
				set { mASTER_DETAIL_COLUMNS_LIST = value; }
			}
			DataGridViewColumn hAS_DETAILS_COLUMN;

			public DataGridViewColumn XHasDetailsColumn {
				get { return hAS_DETAILS_COLUMN; }
				set { hAS_DETAILS_COLUMN = value; }
			}
			DataGridViewColumn iS_EXPANDED_COLUMN;

			public DataGridViewColumn XIsExpandedColumn {
				get { return iS_EXPANDED_COLUMN; }
				set { iS_EXPANDED_COLUMN = value; }
			}
			DataGridViewColumn tIP_REDA_COLUMN;

			public DataGridViewColumn XTipRedaColumn {
				get { return tIP_REDA_COLUMN; }
				set { tIP_REDA_COLUMN = value; }
			}

			DataGridViewColumn xMAIN_FILTER_COLUMN;

			public DataGridViewColumn XMAIN_FILTER_COLUMN {
				get { return xMAIN_FILTER_COLUMN; }
				set { xMAIN_FILTER_COLUMN = value; }
			}
			DataGridViewColumn xID_MAIN_FILTER_COLUMN;

			public DataGridViewColumn XID_MAIN_FILTER_COLUMN {
				get { return xID_MAIN_FILTER_COLUMN; }
				set { xID_MAIN_FILTER_COLUMN = value; }
			}
			List<string> xAGGREGATE_COLUMNS_LIST;

			public List<string> XAGGREGATE_COLUMNS_LIST {
				get { return xAGGREGATE_COLUMNS_LIST; }
				set {
					xAGGREGATE_COLUMNS_LIST = value;
				}
			}

			/// <summary>
			/// The constructor fills all seven properties in one step; any of them may be null.
			/// </summary>
			public EpH_MasterDetailInitializeEventArgs(
				EpMasterDetailDGVColumnDataList masterDetailColumnsList,
				DataGridViewColumn xHasDetailsColumn,
				DataGridViewColumn xIsExpandedColumn,
				DataGridViewColumn xTipRedaColumn,
				DataGridViewColumn xMAIN_FILTER_COLUMN,
				DataGridViewColumn xID_MAIN_FILTER_COLUMN,
				List<string> xAGGREGATE_COLUMNS_LIST
			) {
				XMASTER_DETAIL_COLUMNS_LIST = masterDetailColumnsList;
				XHasDetailsColumn           = xHasDetailsColumn;
				XIsExpandedColumn           = xIsExpandedColumn;
				XTipRedaColumn              = xTipRedaColumn;
				XMAIN_FILTER_COLUMN         = xMAIN_FILTER_COLUMN;
				XID_MAIN_FILTER_COLUMN      = xID_MAIN_FILTER_COLUMN;
				XAGGREGATE_COLUMNS_LIST     = xAGGREGATE_COLUMNS_LIST;
			}
		}
		
		public static void EpH_MasterDetailInitialize(this DataGridView dgv, EpH_MasterDetailInitializeEventArgs e) {
			// Forwards the grid and its setup arguments to EpH_DGV_Sort_Filter_Component; the
			// event-args object is passed as is, not copied.
			EpH_DGV_Sort_Filter_Component.OnMasterDetailInitialize(dgv, e);
		}
		// End od Block added in v3.5.1 -- 18.02.2012
		public static void EpH_TriggerLocSleep(this DataGridView dgv, bool sleep) {
			// Raises the broker event for this grid; every registered handler runs synchronously
			// before this returns.
			BibliotekaKlasa.EpH_DatagridViewExtensions.EpH_DGV_TriggerSleepBroker.OnStaticTriggerSleepChanged(dgv, sleep);
		}
		
		// ENTER/TAB KOMPLETNO TABOVANJE
		public static void EpH_DGV_EnterTabNavigation(
			this DataGridView dgv,
			KeyEventArgs e,
			int prvaEditabilnaKolonaIndex,
			int poslednjaEditabilnaKolonaIndex,
			Func<DataGridView, DataGridViewCell, bool> validacija
		) {
			// Enter or Tab handling for grid editing: after an optional check, the cursor moves
			// right to the next writable cell, or to the next row's first writable cell, and the
			// key press is suppressed so the grid does not also move.
			if (dgv == null) return;
			// In the designer the usage mode is not Runtime, so nothing happens while the form is
			// being edited.
			if (System.ComponentModel.LicenseManager.UsageMode != System.ComponentModel.LicenseUsageMode.Runtime) return;

			// KeyData is compared exactly, so a key combined with Shift, Ctrl or Alt, such as
			// Shift+Tab, is ignored.
			if ((e.KeyData != Keys.Return && e.KeyData != Keys.Return) && e.KeyData != Keys.Tab) return;
			if (dgv.CurrentRow == null) return;
			if (dgv.CurrentCell == null) return;
			if (dgv.CurrentCell.ReadOnly) return;

			// validacija
			if (validacija != null) {
				if (!validacija(dgv, dgv.CurrentCell)) {
					// A failed check stores true in the cell's Tag and suppresses the key, keeping
					// the cursor on the cell.
					dgv.CurrentCell.Tag = e.SuppressKeyPress = true;
					return;
				}
			}

			// A key already suppressed, by this check or by an earlier handler, ends navigation
			// here.
			if (e.SuppressKeyPress) return;

			// Ako je tekuca celija editabilna i ako je indeks tekuce celije manji od ukupnog broja kolona
			int firstCellIndex = prvaEditabilnaKolonaIndex;
			int LastCellIndex  = poslednjaEditabilnaKolonaIndex;

			// From a column between the first editable index and the one before the last, the
			// cursor moves right; columns outside the range move only when they equal the last
			// index.
			if (dgv.CurrentCell.ColumnIndex >= firstCellIndex && dgv.CurrentCell.ColumnIndex < LastCellIndex) {
				// Idi u sledecu celiju desno u istom redu
				try {
					// The next writable cell is searched among all columns with a higher index, so
					// it may lie past the last editable index; hidden writable columns are
					// included.
					DataGridViewCell cell =
						dgv.CurrentRow.Cells.OfType<DataGridViewCell>()
						.Where(p => p.ColumnIndex > dgv.CurrentCell.ColumnIndex && p.ReadOnly == false).First();
					dgv.CurrentCell = cell;
					e.SuppressKeyPress = true;
				} catch {
					// Ako nije EditableCell, idi dole jedan red i levo u prvu celiju
					e.SuppressKeyPress = false;
				}
				if (!e.SuppressKeyPress) {
					// With no writable cell to the right, the cursor goes to the next row's first
					// writable cell at or after the first index.
					int RowIndex = dgv.CurrentCell.RowIndex + 1;
					// On the last row the row number does not advance, so the cursor returns to
					// the first writable cell of the same row.
					if (RowIndex > dgv.RowCount - 1) RowIndex = dgv.CurrentCell.RowIndex;
					try {
						DataGridViewCell cell = dgv.Rows[RowIndex].Cells.OfType<DataGridViewCell>()
							.Where(p => p.ColumnIndex >= firstCellIndex && p.ReadOnly == false).First();
						dgv.CurrentCell = cell;
						e.SuppressKeyPress = true;
					} catch {
						e.SuppressKeyPress = false;
					}
				}
			} else if (dgv.CurrentCell.ColumnIndex == LastCellIndex) {
				// Ako je indeks tekuce celije jednak indeksu poslednje editabilne celije
				// Idi u novi red na celiju koja je prva editabilna
				int RowIndex = dgv.CurrentCell.RowIndex + 1;
				// From the last editable column the cursor moves down a row and wraps to row 0
				// after the last: with 10 rows, leaving row 9 goes to row 0. RowCount includes the
				// new-row placeholder when one is shown.
				if (RowIndex > dgv.RowCount - 1) RowIndex = 0;
				try {
					// When no writable cell is found, the key is not suppressed and the grid
					// handles it normally.
					DataGridViewCell cell = dgv.Rows[RowIndex].Cells.OfType<DataGridViewCell>()
						.Where(p => p.ColumnIndex >= firstCellIndex && p.ReadOnly == false).First();
					dgv.CurrentCell = cell;
					e.SuppressKeyPress = true;
				} catch {
					e.SuppressKeyPress = false;
				}
			}
		}

	}
}
