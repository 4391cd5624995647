/*
 * Hosts a WinForms DataGridView, reached through grid.CustomDgv, inside a WPF user control and
 * keeps it in step with the TableInfo of the TableViewDataContext in DataContext. Column
 * visibility, width and display order live in TableInfo.ShowColumns as ItemSelector entries,
 * matched to columns by header text. The grid event handlers create missing entries on demand and
 * write user changes back to them. Sorting is held in the default collection view over the
 * context's View, mirrored into TableInfo.SortHeaders and shown as header sort glyphs. The row-ID
 * column is skipped throughout and kept hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using ORV.Controls.TableHelper;
using BrineLia;

namespace ORV.Controls
{
	public partial class TableControl : System.Windows.Controls.UserControl, IDisposable
	{
		/// <summary>
		/// Set while ApplyShownColumns runs, so grid_ColumnDisplayIndexChanged ignores the
		/// DisplayIndex changes that method makes itself.
		/// </summary>
		private bool isAppliedShownColumns;

		/// <summary>
		/// Becomes true after the first ApplyShownColumns call with isLoad; until then column
		/// reorders are not saved to RealIndex.
		/// </summary>
		private bool isLoaded;

		public TableControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Marks each default sort header whose name matches a current non-row-ID column header as
		/// removable. It does nothing when the context, its TableInfo or the default sort list is
		/// missing or empty, and headers with no matching column keep their CanRemove value.
		/// </summary>
		public void CheckSortHeadersDefaultIsRemove()
		{
			TableViewDataContext tableViewDataContext = base.DataContext as TableViewDataContext;
			if (tableViewDataContext != null && tableViewDataContext.TableInfoObj != null && tableViewDataContext.TableInfoObj.SortHeadersDefault != null && tableViewDataContext.TableInfoObj.SortHeadersDefault.Any<SortHeader>())
			{
				TableInfo tableInfoObj = tableViewDataContext.TableInfoObj;
				foreach (DataGridViewColumn dataGridViewColumn in this.grid.CustomDgv.Columns)
				{
					if (!(dataGridViewColumn.HeaderText == TableViewDataContext.sRowID))
					{
						SortHeader sortHeader = tableInfoObj.SortHeadersDefault.SingleOrDefault((SortHeader item) => dataGridViewColumn.HeaderText.Equals(item.Name));
						if (sortHeader != null)
						{
							sortHeader.CanRemove = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Drops ShowColumns entries whose name matches no non-row-ID column header, so saved
		/// settings for vanished columns are discarded. It runs only when there are saved entries
		/// and the grid has more than one column.
		/// </summary>
		public void SynchronizeColumnsInfo()
		{
			TableInfo tableInfoObj = (base.DataContext as TableViewDataContext).TableInfoObj;
			if (tableInfoObj.ShowColumns.Count > 0 && this.grid.CustomDgv.Columns.Count > 1)
			{
				this.grid.SuspendLayout();
				for (int i = 0; i < tableInfoObj.ShowColumns.Count; i++)
				{
					bool flag = false;
					for (int j = 0; j < this.grid.CustomDgv.Columns.Count; j++)
					{
						DataGridViewColumn dataGridViewColumn = this.grid.CustomDgv.Columns[j];
						if (!(dataGridViewColumn.HeaderText == TableViewDataContext.sRowID) && tableInfoObj.ShowColumns.ElementAt(i).Name == dataGridViewColumn.HeaderText)
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						// Removing at i shifts the next entry into slot i, so i is decremented to
						// examine it next; e.g. with entries A,B,C and B missing, B is removed at
						// i=1 and C is then checked at i=1.
						tableInfoObj.ShowColumns.RemoveAt(i);
						i--;
					}
				}
				this.grid.ResumeLayout();
			}
		}

		/// <summary>
		/// Pushes ShowColumns onto the grid: each column's Visible follows its entry's IsChecked,
		/// and new columns get a checked entry appended. When visibility or indexes changed, or on
		/// load, it resizes the columns and reapplies widths and display order. With isLoad it
		/// first prunes stale entries and restores saved widths; otherwise it resets saved widths
		/// to 0. If ShowColumns is empty the grid is left alone.
		/// </summary>
		public void ApplyShownColumns(bool isLoad = false)
		{
			this.isAppliedShownColumns = true;
			TableInfo tableInfoObj = (base.DataContext as TableViewDataContext).TableInfoObj;
			if (tableInfoObj.ShowColumns.Any<ItemSelector>())
			{
				if (isLoad)
				{
					this.SynchronizeColumnsInfo();
				}
				this.grid.SuspendLayout();
				bool isVisibilityChanged = false;
				for (int i = 0; i < this.grid.CustomDgv.Columns.Count; i++)
				{
					DataGridViewColumn dataGridViewColumn = this.grid.CustomDgv.Columns[i];
					if (!(dataGridViewColumn.HeaderText == TableViewDataContext.sRowID))
					{
						string sColumnName = dataGridViewColumn.HeaderText;
						ItemSelector itemSelector = tableInfoObj.ShowColumns.Where((ItemSelector item) => sColumnName.Equals(item.Name)).FirstOrDefault<ItemSelector>();
						if (itemSelector == null)
						{
							itemSelector = new ItemSelector
							{
								IsChecked = true,
								Name = sColumnName
							};
							tableInfoObj.ShowColumns.Add(itemSelector);
						}
						if (dataGridViewColumn.Visible != itemSelector.IsChecked)
						{
							dataGridViewColumn.Visible = itemSelector.IsChecked;
							isVisibilityChanged = true;
						}
					}
				}
				// SyncIndexColumns reports whether it changed any indexes, and that result forces
				// the layout pass below just as a visibility change does.
				bool isIndexChanged = tableInfoObj.SyncIndexColumns();
				if (isVisibilityChanged || isIndexChanged || isLoad)
				{
					// Row headers are shown only while at least one column is visible.
					this.grid.RowHeadersVisible = (this.grid.CustomDgv.Columns.GetColumnCount(DataGridViewElementStates.Visible) > 0);
					this.grid.CustomDgv.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
					// If the auto-sized visible columns plus the row header fit inside the grid
					// width, Fill mode stretches them over the spare space; the mode is set back
					// to None after ResumeLayout.
					if (this.grid.CustomDgv.Columns.GetColumnsWidth(DataGridViewElementStates.Visible) + this.grid.CustomDgv.RowHeadersWidth <= this.grid.CustomDgv.Width)
					{
						this.grid.CustomDgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
					}
					// Setting one column's DisplayIndex shifts the others, so the assignment pass
					// repeats until GetIsSyncDisplayIndexes finds every column at its entry's
					// RealIndex.
					do
					{
						foreach (DataGridViewColumn dataGridViewColumn in this.grid.CustomDgv.Columns)
						{
							if (!(dataGridViewColumn.HeaderText == TableViewDataContext.sRowID))
							{
								string sColumnName = dataGridViewColumn.HeaderText;
								ItemSelector itemSelector = tableInfoObj.ShowColumns.Where((ItemSelector item) => sColumnName.Equals(item.Name)).FirstOrDefault<ItemSelector>();
								if (isLoad)
								{
									if (itemSelector != null && itemSelector.Width > 0)
									{
										dataGridViewColumn.Width = itemSelector.Width;
									}
								}
								else
								{
									itemSelector.Width = 0;
								}
								dataGridViewColumn.DisplayIndex = itemSelector.RealIndex;
							}
						}
					}
					while (!this.GetIsSyncDisplayIndexes());
				}
				this.grid.ResumeLayout();
				this.grid.CustomDgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
			}
			this.isAppliedShownColumns = false;
			if (isLoad && !this.isLoaded)
			{
				this.isLoaded = true;
			}
		}

		/// <summary>
		/// Returns true only when every non-row-ID column's DisplayIndex equals the RealIndex of
		/// the ShowColumns entry with the same name, stopping at the first mismatch. A grid holding
		/// only the row-ID column yields true.
		/// </summary>
		private bool GetIsSyncDisplayIndexes()
		{
			bool Result = true;
			TableInfo tableInfoObj = (base.DataContext as TableViewDataContext).TableInfoObj;
			foreach (DataGridViewColumn dataGridViewColumn in this.grid.CustomDgv.Columns)
			{
				if (!(dataGridViewColumn.HeaderText == TableViewDataContext.sRowID))
				{
					ItemSelector itemSelector = tableInfoObj.ShowColumns.Where((ItemSelector item) => dataGridViewColumn.HeaderText.Equals(item.Name)).FirstOrDefault<ItemSelector>();
					Result = (itemSelector.RealIndex == dataGridViewColumn.DisplayIndex);
					if (!Result)
					{
						break;
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Rebuilds the default collection view's sort from TableInfo.SortHeaders in list order,
		/// keeping only headers that name a current non-row-ID column. It then refreshes the view
		/// and sets each column's sort glyph from the matching description, or None.
		/// </summary>
		public void ApplySortHeaders(bool isLoad)
		{
			TableViewDataContext tableViewDataContext = base.DataContext as TableViewDataContext;
			if (tableViewDataContext != null)
			{
				ObservableCollection<SortHeader> sortHeaders = tableViewDataContext.TableInfoObj.SortHeaders;
				ICollectionView collectionView = CollectionViewSource.GetDefaultView(tableViewDataContext.View);
				collectionView.SortDescriptions.Clear();
				foreach (SortHeader sortHeader in sortHeaders)
				{
					// flag ends true only if the search broke on a matching column; otherwise each
					// later column overwrites it.
					bool flag = false;
					foreach (DataGridViewColumn dataGridViewColumn in this.grid.CustomDgv.Columns)
					{
						if (!(dataGridViewColumn.HeaderText == TableViewDataContext.sRowID))
						{
							flag = dataGridViewColumn.HeaderText.Equals(sortHeader.Name);
							if (flag)
							{
								break;
							}
						}
					}
					if (flag)
					{
						collectionView.SortDescriptions.Add(new SortDescription(sortHeader.Name, sortHeader.Direction));
					}
				}
				collectionView.Refresh();
				for (int i = 0; i < this.grid.CustomDgv.Columns.Count; i++)
				{
					if (collectionView.SortDescriptions.Any((SortDescription sortCol) => sortCol.PropertyName.Equals(this.grid.CustomDgv.Columns[i].HeaderText)))
					{
						this.grid.CustomDgv.Columns[i].HeaderCell.SortGlyphDirection = ((collectionView.SortDescriptions.Single((SortDescription sc) => sc.PropertyName.Equals(this.grid.CustomDgv.Columns[i].HeaderText)).Direction == ListSortDirection.Ascending) ? SortOrder.Ascending : SortOrder.Descending);
					}
					else
						this.grid.CustomDgv.Columns[i].HeaderCell.SortGlyphDirection = SortOrder.None;
				}
			}
		}

		/// <summary>
		/// Raised with the row index when a row is chosen by double-click or Enter.
		/// </summary>
		public event TableControl.SelectRowEventHandler SelectRow;

		/// <summary>
		/// Configures each column as the grid adds it. The row-ID column is hidden and returns
		/// early. Other columns get programmatic sorting, which grid_ColumnHeaderMouseClick drives,
		/// plus a ShowColumns entry, visibility from IsChecked, right alignment and a 50-pixel
		/// minimum width.
		/// </summary>
		private void grid_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
		{
			TableViewDataContext tableViewDataContext = base.DataContext as TableViewDataContext;
			DataGridViewColumn column = e.Column;
			string sHeader = column.HeaderText;
			if (!(sHeader == TableViewDataContext.sRowID))
			{
				column.SortMode = DataGridViewColumnSortMode.Programmatic;
				try
				{
					TableInfo tableInfoObj = tableViewDataContext.TableInfoObj;
					ItemSelector itemSelector = tableInfoObj.ShowColumns.Where((ItemSelector item) => sHeader.Equals(item.Name)).FirstOrDefault<ItemSelector>();
					if (itemSelector == null)
					{
						itemSelector = new ItemSelector
						{
							IsChecked = true,
							Name = sHeader
						};
						tableInfoObj.ShowColumns.Add(itemSelector);
					}
					// For the Auto digit format, every row's value in this column is cast to
					// double and passed to StringHelpers to derive the digit count used when
					// formatting. If a value is not a double the cast throws, the catch skips the
					// rest of the block, and visibility is left unset.
					if (itemSelector.Range.Contains(EDigitFormatType.Auto))
					{
						double[] array = new double[tableViewDataContext.View.Table.Rows.Count];
						for (int i = 0; i < tableViewDataContext.View.Table.Rows.Count; i++)
						{
							array[i] = (double)tableViewDataContext.View[i][e.Column.HeaderText];
						}
						itemSelector.CountSymbolsHelper = StringHelpers.GetOptimizeStringFormatDoubleCountForValues(array, false, null, true);
					}
					column.Visible = itemSelector.IsChecked;
				}
				catch (Exception)
				{
				}
			}
			else
			{
				column.Visible = false;
				return;
			}
			column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
			column.MinimumWidth = 50;
		}

		/// <summary>
		/// Replaces each non-row-ID cell's display value with the text produced by its column's
		/// ItemSelector, adding a checked entry if the column has none. FormattingApplied tells the
		/// grid not to format the value again.
		/// </summary>
		private void grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			DataGridView dataGridView = sender as DataGridView;
			if (dataGridView != null)
			{
				string sHeader = dataGridView.Columns[e.ColumnIndex].HeaderText;
				if (sHeader == TableViewDataContext.sRowID)
				{
					return;
				}
				TableInfo tableInfoObj = (base.DataContext as TableViewDataContext).TableInfoObj;
				ItemSelector itemSelector = tableInfoObj.ShowColumns.Where((ItemSelector item) => sHeader.Equals(item.Name)).FirstOrDefault<ItemSelector>();
				if (itemSelector == null)
				{
					itemSelector = new ItemSelector
					{
						IsChecked = true,
						Name = sHeader
					};
					tableInfoObj.ShowColumns.Add(itemSelector);
				}
				e.Value = itemSelector.GetValueToStringFormat(e.Value);
				e.FormattingApplied = true;
			}
		}

		/// <summary>
		/// Forwards the double-clicked row index to SelectRow subscribers; e.RowIndex is -1 when
		/// the header row is double-clicked.
		/// </summary>
		private void grid_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (this.SelectRow == null)
			{
				return;
			}
			lock (this.SelectRow)
			{
				this.SelectRow(this, e.RowIndex);
			}
		}

		/// <summary>
		/// Handles keyboard shortcuts on the grid: Enter raises SelectRow for the first selected
		/// row, Ctrl+C copies through the data context as text, Ctrl+S runs the view model's save
		/// command, and a plain Tab is swallowed. Each handled key sets e.Handled so the grid does
		/// not process it too, and keys already handled are ignored.
		/// </summary>
		private void grid_GridKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.Handled)
			{
				return;
			}
			if (e.KeyCode == System.Windows.Forms.Keys.Return || e.KeyData.Equals(System.Windows.Input.Key.Return))
			{
				if (this.SelectRow == null)
				{
					return;
				}
				lock (this.SelectRow)
				{
					if (this.grid.CustomDgv.SelectedRows.Count > 0)
					{
						this.SelectRow(this, this.grid.CustomDgv.SelectedRows[0].Index);
					}
				}
				e.Handled = true;
				return;
			}
			else
			{
				if (e.Control && e.KeyCode == System.Windows.Forms.Keys.C)
				{
					TableViewDataContext tableViewDataContext = base.DataContext as TableViewDataContext;
					DataGridView dataGridView = sender as DataGridView;
					if (tableViewDataContext != null && dataGridView != null)
					{
						tableViewDataContext.Copy2ClipBoardAsText(dataGridView);
					}
					e.Handled = true;
					return;
				}
				if (e.Control && e.KeyCode == System.Windows.Forms.Keys.S)
				{
					TableViewDataContext tableViewDataContext = base.DataContext as TableViewDataContext;
					if (tableViewDataContext != null && tableViewDataContext.OrvVM != null)
					{
						tableViewDataContext.OrvVM.SaveContentCommand.Execute(this);
					}
					e.Handled = true;
					return;
				}
				if (!e.Control && e.KeyCode == System.Windows.Forms.Keys.Tab)
				{
					e.Handled = true;
				}
				return;
			}
		}

		/// <summary>
		/// Updates the sort when a header is clicked. Without Shift, descriptions on other columns
		/// are dropped; with Shift they stay, so several columns sort together. A description on
		/// the clicked column cycles ascending, descending, removed, and an unsorted column is
		/// appended as ascending. Example: with A ascending and B descending, Shift-click on C
		/// gives A asc, B desc, C asc, while a plain click on B removes A and toggles B to
		/// ascending, which removes it too. Glyphs and TableInfo.SortHeaders are then rebuilt from
		/// the view.
		/// </summary>
		private void grid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			TableViewDataContext tableViewDataContext = base.DataContext as TableViewDataContext;
			if (e.ColumnIndex < 0 || tableViewDataContext == null)
			{
				return;
			}
			DataGridView dGV = sender as DataGridView;
			if (dGV == null)
			{
				return;
			}
			this.grid.SuspendLayout();
			ICollectionView collectionView = CollectionViewSource.GetDefaultView(tableViewDataContext.View);
			if (collectionView != null && collectionView.SortDescriptions.Any<SortDescription>())
			{
				bool flag = true;
				for (int i = 0; i < collectionView.SortDescriptions.Count; i++)
				{
					if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
					{
						if (!collectionView.SortDescriptions[i].PropertyName.Equals(dGV.Columns[e.ColumnIndex].HeaderText))
						{
							// Decrementing i after removal makes the description that moved into
							// slot i the next one examined.
							collectionView.SortDescriptions.RemoveAt(i);
							i--;
							continue;
						}
					}
					if (collectionView.SortDescriptions[i].PropertyName.Equals(dGV.Columns[e.ColumnIndex].HeaderText))
					{
						ListSortDirection direction = (collectionView.SortDescriptions[i].Direction == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
						collectionView.SortDescriptions.RemoveAt(i);
						if (direction == ListSortDirection.Descending)
						{
							// Reinserting at i keeps the column at its priority position among
							// several sort columns.
							collectionView.SortDescriptions.Insert(i, new SortDescription(dGV.Columns[e.ColumnIndex].HeaderText, direction));
						}
						flag = false;
					}
				}
				if (flag)
				{
					collectionView.SortDescriptions.Add(new SortDescription(dGV.Columns[e.ColumnIndex].HeaderText, ListSortDirection.Ascending));
				}
			}
			else
			{
				collectionView.SortDescriptions.Add(new SortDescription(dGV.Columns[e.ColumnIndex].HeaderText, ListSortDirection.Ascending));
			}
			for (int j = 0; j < dGV.Columns.Count; j++)
			{
				if (collectionView.SortDescriptions.Any((SortDescription sortCol) => sortCol.PropertyName.Equals(dGV.Columns[j].HeaderText)))
				{
					dGV.Columns[j].HeaderCell.SortGlyphDirection = ((collectionView.SortDescriptions.Single((SortDescription sc) => sc.PropertyName.Equals(dGV.Columns[j].HeaderText)).Direction == ListSortDirection.Ascending) ? SortOrder.Ascending : SortOrder.Descending);
				}
				else
					dGV.Columns[j].HeaderCell.SortGlyphDirection = SortOrder.None;
			}
			tableViewDataContext.TableInfoObj.SortHeaders.Clear();
			foreach (SortDescription sortDescription in collectionView.SortDescriptions)
			{
				tableViewDataContext.TableInfoObj.SortHeaders.Add(new SortHeader
				{
					Name = sortDescription.PropertyName,
					Direction = sortDescription.Direction
				});
			}
			this.grid.ResumeLayout();
		}

		/// <summary>
		/// Records the new width of a non-row-ID column in its ShowColumns entry, creating a
		/// checked entry if needed; ApplyShownColumns with isLoad restores these widths.
		/// </summary>
		private void grid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			TableViewDataContext tableViewDataContext = base.DataContext as TableViewDataContext;
			DataGridView dataGridView = sender as DataGridView;
			if (e.Column == null || tableViewDataContext == null || dataGridView == null)
			{
				return;
			}
			DataGridViewColumn column = e.Column;
			string sHeader = column.HeaderText;
			if (sHeader == TableViewDataContext.sRowID)
			{
				return;
			}
			try
			{
				TableInfo tableInfoObj = tableViewDataContext.TableInfoObj;
				ItemSelector itemSelector = tableInfoObj.ShowColumns.Where((ItemSelector item) => sHeader.Equals(item.Name)).FirstOrDefault<ItemSelector>();
				if (itemSelector == null)
				{
					itemSelector = new ItemSelector
					{
						IsChecked = true,
						Name = sHeader
					};
					tableInfoObj.ShowColumns.Add(itemSelector);
				}
				itemSelector.Width = column.Width;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Saves a column's new DisplayIndex as its entry's RealIndex. This happens only after the
		/// first load and not while ApplyShownColumns is reordering, so programmatic moves do not
		/// overwrite the saved order.
		/// </summary>
		private void grid_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
		{
			if (!this.isAppliedShownColumns && this.isLoaded)
			{
				TableViewDataContext tableViewDataContext = base.DataContext as TableViewDataContext;
				DataGridView dataGridView = sender as DataGridView;
				if (e.Column == null || tableViewDataContext == null || dataGridView == null)
				{
					return;
				}
				DataGridViewColumn column = e.Column;
				string sHeader = column.HeaderText;
				if (sHeader == TableViewDataContext.sRowID)
				{
					return;
				}
				ItemSelector itemSelector = tableViewDataContext.TableInfoObj.ShowColumns.Where((ItemSelector item) => sHeader.Equals(item.Name)).FirstOrDefault<ItemSelector>();
				itemSelector.RealIndex = column.DisplayIndex;
			}
		}

		/// <summary>
		/// Disposes the hosted grid.
		/// </summary>
		public void Dispose()
		{
			this.grid.Dispose();
		}

		/// <summary>
		/// Handler signature for SelectRow; selected_row is the grid row index.
		/// </summary>
		public delegate void SelectRowEventHandler(object sender, int selected_row);
	}
}
