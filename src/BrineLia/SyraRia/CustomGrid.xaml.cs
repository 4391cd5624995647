/*
 * Hosts a Windows Forms CustomDataGridView inside a WPF user control and scrolls it through
 * separate WPF scroll bars. Dependency properties push their values into the inner grid from
 * change callbacks, and the inner grid's events are re-raised through this control's own events
 * with the inner grid's sender and arguments. ScrollsReinit recomputes both bars from row counts
 * and column widths when the data, size or visible columns change, unless SuspendLayout has set
 * IsLayoutSuspended; ResumeLayout clears it and recomputes. Horizontal bar values are pixel
 * offsets divided by 100. A second instance can be linked through DependentCustomGrid so this grid
 * copies its column widths and horizontal position.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using BrineLia.MiveMex;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BrineLia.SyraRia {
	/// <summary>
	/// Interaction logic for CustomGrid.xaml
	/// </summary>
	[ComVisible(false)]
	public partial class CustomGridView: System.Windows.Controls.UserControl, IDisposable {
		/// <summary>
		/// Created in the constructor and set as the host's child; every callback and handler below
		/// reads it, and a grid assigned later has none of the constructor's handlers attached.
		/// </summary>
		public CustomDataGridView CustomDgv { get; set; }
		/// <summary>
		/// Each private event backs a public event of the same shape through explicit add/remove
		/// accessors; the CustomDgv_* handlers below invoke it only when someone has subscribed.
		/// </summary>
		private event DataGridViewColumnEventHandler columnAddedHandler;
		public event DataGridViewColumnEventHandler ColumnAdded { add { columnAddedHandler += value; } remove { columnAddedHandler -= value; } }
		private event DataGridViewCellFormattingEventHandler cellFormattingHandler;
		public event DataGridViewCellFormattingEventHandler CellFormatting { add { cellFormattingHandler += value; } remove { cellFormattingHandler -= value; } }
		private event DataGridViewCellMouseEventHandler cellMouseDoubleClickHandler;
		public event DataGridViewCellMouseEventHandler CellMouseDoubleClick { add { cellMouseDoubleClickHandler += value; } remove { cellMouseDoubleClickHandler -= value; } }
		private event KeyEventHandler gridKeyDownHandler;
		public event KeyEventHandler GridKeyDown { add { gridKeyDownHandler += value; } remove { gridKeyDownHandler -= value; } }
		private event DataGridViewCellMouseEventHandler columnHeaderMouseClickHandler;
		public event DataGridViewCellMouseEventHandler ColumnHeaderMouseClick { add { columnHeaderMouseClickHandler += value; } remove { columnHeaderMouseClickHandler -= value; } }
		private event DataGridViewColumnEventHandler columnWidthChangedHandler;
		public event DataGridViewColumnEventHandler ColumnWidthChanged { add { columnWidthChangedHandler += value; } remove { columnWidthChangedHandler -= value; } }
		private event DataGridViewColumnEventHandler columnDisplayIndexChangedHandler;
		public event DataGridViewColumnEventHandler ColumnDisplayIndexChanged { add { columnDisplayIndexChangedHandler += value; } remove { columnDisplayIndexChangedHandler -= value; } }
		/// <summary>
		/// Set by SuspendLayout and cleared by ResumeLayout; while true, width and visibility
		/// changes skip ScrollsReinit, and width and display index changes are not forwarded to
		/// subscribers.
		/// </summary>
		public bool IsLayoutSuspended { get; set; }

		/// <summary>
		/// Returns the Index of the middle column among those currently displayed, or -1 when none
		/// are. With five displayed columns, columnsCount / 2 is 2, so the third displayed column
		/// in collection order is chosen. The keyboard and header-click handlers use it to place
		/// the current cell.
		/// </summary>
		public int DisplayedCellIndex {
			get {
				int retVal = -1;
				int columnsCount = CustomDgv.Columns.GetColumnCount(DataGridViewElementStates.Displayed);
				if(CustomDgv != null && columnsCount > 0) {
					retVal = CustomDgv.Columns.Cast<DataGridViewColumn>().Where(c => c.State.HasFlag(DataGridViewElementStates.Displayed)).ElementAt(columnsCount / 2).Index;
				}
				return retVal;
			}
		}

		#region Properties
		public object DataSource {
			get { return GetValue(DataSourceProperty); }
			set { SetValue(DataSourceProperty, value); }
		}
		public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(CustomGridView),
			new UIPropertyMetadata(null, new PropertyChangedCallback(ChangingDataSource)));
		/// <summary>
		/// Runs on each DataSource change: hands the new source and this control's DataContext to
		/// the inner grid, drops the grid's selection and resizes the scroll bars for the new row
		/// count.
		/// </summary>
		private static void ChangingDataSource(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
			CustomGridView customGrid = obj as CustomGridView;
			customGrid.CustomDgv.DataSource = customGrid.DataSource;
			customGrid.CustomDgv.DataContext = customGrid.DataContext;
			customGrid.CustomDgv.ClearSelection();
			customGrid.ScrollsReinit();
		}

		public bool RowHeadersVisible {
			get { return (bool)GetValue(RowHeadersVisibleProperty); }
			set { SetValue(RowHeadersVisibleProperty, value); }
		}
		public static readonly DependencyProperty RowHeadersVisibleProperty = DependencyProperty.Register("RowHeadersVisible", typeof(bool), typeof(CustomGridView),
			new UIPropertyMetadata(true, new PropertyChangedCallback(RowHeadersVisiblePropertyChanged)));
		/// <summary>
		/// These boolean change callbacks copy the new value into the matching property of the
		/// inner grid, doing nothing if it hasn't been created yet.
		/// </summary>
		private static void RowHeadersVisiblePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			CustomGridView customGrid = obj as CustomGridView;
			if(customGrid != null && customGrid.CustomDgv != null) {
				customGrid.CustomDgv.RowHeadersVisible = customGrid.RowHeadersVisible;
			}
		}

		public bool ColumnHeadersVisible {
			get { return (bool)GetValue(ColumnHeadersVisibleProperty); }
			set { SetValue(ColumnHeadersVisibleProperty, value); }
		}
		public static readonly DependencyProperty ColumnHeadersVisibleProperty = DependencyProperty.Register("ColumnHeadersVisible", typeof(bool), typeof(CustomGridView),
			new UIPropertyMetadata(true, new PropertyChangedCallback(ColumnHeadersVisiblePropertyChanged)));
		private static void ColumnHeadersVisiblePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			CustomGridView customGrid = obj as CustomGridView;
			if(customGrid != null && customGrid.CustomDgv != null) {
				customGrid.CustomDgv.ColumnHeadersVisible = customGrid.ColumnHeadersVisible;
			}
		}

		public bool IsCellColored {
			get { return (bool)GetValue(IsCellColoredProperty); }
			set { SetValue(IsCellColoredProperty, value); }
		}
		public static readonly DependencyProperty IsCellColoredProperty = DependencyProperty.Register("IsCellColored", typeof(bool), typeof(CustomGridView),
			new UIPropertyMetadata(true, new PropertyChangedCallback(IsCellColoredPropertyChanged)));
		private static void IsCellColoredPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			CustomGridView customGrid = obj as CustomGridView;
			if(customGrid != null && customGrid.CustomDgv != null) {
				customGrid.CustomDgv.IsCellColored = customGrid.IsCellColored;
			}
		}

		public bool IsRowHeaderTextVisible {
			get { return (bool)GetValue(IsRowHeaderTextVisibleProperty); }
			set { SetValue(IsRowHeaderTextVisibleProperty, value); }
		}
		public static readonly DependencyProperty IsRowHeaderTextVisibleProperty = DependencyProperty.Register("IsRowHeaderTextVisible", typeof(bool), typeof(CustomGridView),
			new UIPropertyMetadata(true, new PropertyChangedCallback(IsRowHeaderTextVisiblePropertyChanged)));
		private static void IsRowHeaderTextVisiblePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			CustomGridView customGrid = obj as CustomGridView;
			if(customGrid != null && customGrid.CustomDgv != null) {
				customGrid.CustomDgv.IsRowHeaderTextVisible = customGrid.IsRowHeaderTextVisible;
			}
		}

		/// <summary>
		/// Has no callback and is read only by ScrollsReinit, so a change takes effect the next
		/// time the bars are recalculated; when false the bars stay collapsed even if the content
		/// overflows.
		/// </summary>
		public bool IsScrollsVisible {
			get { return (bool)GetValue(IsScrollsVisibleProperty); }
			set { SetValue(IsScrollsVisibleProperty, value); }
		}
		public static readonly DependencyProperty IsScrollsVisibleProperty = DependencyProperty.Register("IsScrollsVisible", typeof(bool), typeof(CustomGridView),
			new UIPropertyMetadata(true));

		public object DependentCustomGrid {
			get { return GetValue(DependentCustomGridProperty); }
			set { SetValue(DependentCustomGridProperty, value); }
		}
		public static readonly DependencyProperty DependentCustomGridProperty = DependencyProperty.Register("DependentCustomGrid", typeof(object), typeof(CustomGridView),
			new UIPropertyMetadata(null, new PropertyChangedCallback(ChangingDependentCustomGrid)));
		/// <summary>
		/// When another CustomGridView is assigned, this grid switches to white grid lines and
		/// white selection colors with black selected text, then subscribes to the other grid so
		/// its resizes and width changes copy widths here and its horizontal bar moves this one.
		/// Any other value still applies the colors but links nothing.
		/// </summary>
		private static void ChangingDependentCustomGrid(DependencyObject obj, DependencyPropertyChangedEventArgs ev) {
			CustomGridView customGrid = obj as CustomGridView;
			CustomGridView customHeaderGrid = customGrid.DependentCustomGrid as CustomGridView;
			customGrid.CustomDgv.GridLinesColor = System.Drawing.Color.White;
			customGrid.CustomDgv.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
			customGrid.CustomDgv.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.White;
			customGrid.CustomDgv.RowHeadersDefaultCellStyle.SelectionBackColor = System.Drawing.Color.White;
			if(customHeaderGrid == null) return;
			customHeaderGrid.CustomDgv.Resize += new EventHandler(customGrid.DependentCustomDgv_Resize);
			customHeaderGrid.CustomDgv.ColumnWidthChanged += new DataGridViewColumnEventHandler(customGrid.DependentCustomDgv_Resize);
			customHeaderGrid.CustomHorizontalScroll.ValueChanged += new RoutedPropertyChangedEventHandler<double>(customGrid.CustomHorizontalScroll_ValueChanged);
		}
		/// <summary>
		/// Follows the linked grid's horizontal bar: e.NewValue is in hundreds of pixels, so 2.5
		/// becomes an offset of 250. The comparison skips work when this grid is already there, and
		/// exceptions from setting the offset are ignored.
		/// </summary>
		private void CustomHorizontalScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			try {
				if((int)Math.Round(e.NewValue * 100D) != CustomDgv.HorizontalScrollingOffset) {
					CustomHorizontalScroll.Value = e.NewValue;
					CustomDgv.HorizontalScrollingOffset = (int)Math.Round(e.NewValue * 100D);
				}
			}catch(Exception) { }
		}
		/// <summary>
		/// Copies each column width from the linked grid onto the column with the same Name here;
		/// sender must be a CustomDataGridView and each of its column names must exist in this
		/// grid, or the lookup yields null and the assignment throws.
		/// </summary>
		private void DependentCustomDgv_Resize(object sender, EventArgs e) {
			foreach(DataGridViewColumn column in (sender as CustomDataGridView).Columns) {
				CustomDgv.Columns[column.Name].Width = column.Width;
			}
		}

		/// <summary>
		/// Exposes the WPF vertical scroll bar element, set once in the constructor, so it can be
		/// reached or bound from outside.
		/// </summary>
		public object VerticalScroll {
			get { return GetValue(VerticalScrollProperty); }
			private set { SetValue(VerticalScrollProperty, value); }
		}
		public static readonly DependencyProperty VerticalScrollProperty = DependencyProperty.Register("VerticalScroll", typeof(object), typeof(CustomGridView),
			new UIPropertyMetadata(null));

		public bool IsReadOnly {
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CustomGridView),
			new UIPropertyMetadata(false, new PropertyChangedCallback(IsReadOnlyPropertyChanged)));
		private static void IsReadOnlyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			CustomGridView customGrid = obj as CustomGridView;
			if(customGrid != null && customGrid.CustomDgv != null) {
				customGrid.CustomDgv.ReadOnly = customGrid.IsReadOnly;
			}
		}
		#endregion

		public CustomGridView() {
			InitializeComponent();

			VerticalScroll = CustomVerticalScroll;

			CustomDgv = new CustomDataGridView();
			CustomDgv.ColumnAdded += new DataGridViewColumnEventHandler(CustomDgv_ColumnAdded);
			CustomDgv.CellFormatting += new DataGridViewCellFormattingEventHandler(CustomDgv_CellFormatting);
			CustomDgv.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(CustomDgv_CellMouseDoubleClick);
			CustomDgv.KeyDown += new KeyEventHandler(CustomDgv_KeyDown);
			CustomDgv.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(CustomDgv_ColumnHeaderMouseClick);
			// The inner grid is shown through the WindowsFormsHost; the handlers attached after
			// this keep the WPF bars in step with it.
			WinFormHost.Child = CustomDgv;
			CustomDgv.DataSourceChanged += new EventHandler(this.MyDgv_DataSourceChanged);
			CustomDgv.Resize += new EventHandler(this.MyDgv_Resize);
			CustomDgv.Scroll += new System.Windows.Forms.ScrollEventHandler(this.MyDgv_Scroll);
			CustomDgv.MouseWheel += new MouseEventHandler(this.MyDgv_MouseWheel);
			CustomDgv.ColumnStateChanged += new DataGridViewColumnStateChangedEventHandler(CustomDgv_ColumnStateChanged);
			CustomDgv.ColumnWidthChanged += new DataGridViewColumnEventHandler(CustomDgv_ColumnWidthChanged);
			CustomDgv.ColumnDisplayIndexChanged += new DataGridViewColumnEventHandler(CustomDgv_ColumnDisplayIndexChanged);

			RowHeadersVisible = RowHeadersVisible;
		}

		private void CustomDgv_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e) {
			if(!IsLayoutSuspended && columnDisplayIndexChangedHandler != null) {
				columnDisplayIndexChangedHandler.Invoke(sender, e);
			}
		}

		/// <summary>
		/// A width change alters the total column width, so the horizontal range is recomputed
		/// before subscribers hear of it.
		/// </summary>
		private void CustomDgv_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e) {
			if(!IsLayoutSuspended) {
				ScrollsReinit();
				if(columnWidthChangedHandler != null) {
					columnWidthChangedHandler.Invoke(sender, e);
				}
			}
		}

		/// <summary>
		/// Subscribers run first; afterwards, if the grid has rows, the first row is selected and
		/// the current cell moves to row 0 in the middle displayed column.
		/// </summary>
		private void CustomDgv_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
			CustomDataGridView customDgv = sender as CustomDataGridView;
			if(columnHeaderMouseClickHandler != null) {
				columnHeaderMouseClickHandler.Invoke(sender, e);
			}
			if(customDgv != null && customDgv.Rows.Count > 0) {
				customDgv.Rows[0].Selected = true;
				int index = DisplayedCellIndex;
				if(index > -1) {
					customDgv.CurrentCell = customDgv.Rows[0].Cells[index];
				}
			}
		}

		/// <summary>
		/// Takes over arrow and paging navigation. Left and Right step the WPF horizontal bar by
		/// SmallChange, clamped to 0..Maximum, and apply it as a pixel offset; the other handled
		/// keys move a single selected row while keeping the current cell in the middle displayed
		/// column.
		/// </summary>
		private void CustomDgv_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) {
				double newVal = CustomHorizontalScroll.Value;
				if(e.KeyCode == Keys.Left) {
					if(newVal - CustomHorizontalScroll.SmallChange < 0D) {
						newVal = 0;
					}else {
						newVal -= CustomHorizontalScroll.SmallChange;
					}
				}else {
					if(newVal + CustomHorizontalScroll.SmallChange > CustomHorizontalScroll.Maximum) {
						newVal = CustomHorizontalScroll.Maximum;
					}else {
						newVal += CustomHorizontalScroll.SmallChange;
					}
				}
				CustomHorizontalScroll.Value = newVal;
				// Passing the grid as sender makes CustomHorizontalScroll_Scroll scroll this
				// DataGridView; newVal 2.4 gives an offset of 240 pixels.
				CustomHorizontalScroll_Scroll(sender, new System.Windows.Controls.Primitives.ScrollEventArgs(e.KeyCode == Keys.Left ? System.Windows.Controls.Primitives.ScrollEventType.SmallDecrement : System.Windows.Controls.Primitives.ScrollEventType.SmallIncrement, newVal));
				e.Handled = true;
			}else {
				DataGridView customDgv = sender as DataGridView;
				int index = DisplayedCellIndex;
				if(customDgv != null && customDgv.CurrentRow != null) {
					bool isSelectionChanged = false;
					// Home and End jump to the first or last row; the old current row is
					// invalidated so its highlight is repainted after ClearSelection.
					if(e.KeyCode == Keys.End || e.KeyCode == Keys.Home) {
						customDgv.ClearSelection();
						customDgv.InvalidateRow(customDgv.CurrentRow.Index);
						customDgv.Rows[e.KeyCode == Keys.End ? customDgv.Rows.Count - 1 : 0].Selected = true;
						if(index > -1) {
							customDgv.CurrentCell = customDgv.Rows[e.KeyCode == Keys.End ? customDgv.Rows.Count - 1 : 0].Cells[index];
						}
						isSelectionChanged = true;
						e.Handled = true;
					}
					if(e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown) {
						int newIndex = customDgv.CurrentRow.Index;
						if(e.KeyCode == Keys.Up || e.KeyCode == Keys.PageUp) {
							// PageUp and PageDown move by the number of displayed rows: from row
							// 10 with 15 rows on screen, PageDown gives 25, clamped to Rows.Count
							// - 1, and PageUp gives -5, clamped to 0.
							newIndex -= e.KeyCode == Keys.Up ? 1 : customDgv.Rows.GetRowCount(DataGridViewElementStates.Displayed);
							if(newIndex < 0) {
								newIndex = 0;
							}
						}
						else if(e.KeyCode == Keys.Down || e.KeyCode == Keys.PageDown) {
							newIndex += e.KeyCode == Keys.Down ? 1 : customDgv.Rows.GetRowCount(DataGridViewElementStates.Displayed);
							if(newIndex > customDgv.Rows.Count - 1) {
								newIndex = customDgv.Rows.Count - 1;
							}
						}
						customDgv.ClearSelection();
						customDgv.InvalidateRow(customDgv.CurrentRow.Index);
						customDgv.Rows[newIndex].Selected = true;
						if(index > -1) {
							customDgv.CurrentCell = customDgv.Rows[newIndex].Cells[index];
						}
						isSelectionChanged = true;
						e.Handled = true;
					}
					// Newly selected rows are invalidated too so the selection repaints at once.
					if(isSelectionChanged && customDgv.SelectedRows != null && customDgv.SelectedRows.Count > 0) {
						for(int i = 0; i < customDgv.SelectedRows.Count; i++) {
							customDgv.InvalidateRow(customDgv.SelectedRows[i].Index);
						}
					}
				}
			}
			// Keys marked handled above are not forwarded. Unhandled keys go to GridKeyDown
			// subscribers, Tab included; when there are none, Tab without Ctrl is marked handled
			// instead.
			if(!e.Handled && gridKeyDownHandler != null) {
				gridKeyDownHandler.Invoke(sender, e);
			}else if(e.KeyCode == Keys.Tab && !e.Control) {
				e.Handled = true;
			}
		}

		/// <summary>
		/// Only visibility changes alter the visible column width and so the horizontal range;
		/// other state changes are ignored.
		/// </summary>
		private void CustomDgv_ColumnStateChanged(object sender, DataGridViewColumnStateChangedEventArgs e) {
			if(e.StateChanged == DataGridViewElementStates.Visible && !IsLayoutSuspended) {
				ScrollsReinit();
			}
		}
		private void CustomDgv_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e) {
			if(cellMouseDoubleClickHandler != null) {
				cellMouseDoubleClickHandler.Invoke(sender, e);
			}
		}
		private void CustomDgv_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
			if(cellFormattingHandler != null) {
				cellFormattingHandler.Invoke(sender, e);
			}
		}
		private void CustomDgv_ColumnAdded(object sender, DataGridViewColumnEventArgs e) {
			if(columnAddedHandler != null) {
				columnAddedHandler.Invoke(sender, e);
			}
		}

		/// <summary>
		/// Converts a wheel turn into rows: e.Delta 120 with three scroll lines gives 120 * 3 / 120
		/// = 3 in integer arithmetic, so a positive delta moves the first displayed row up by 3 and
		/// -120 moves it down by 3. The result is clamped to the bar range and applied to the grid;
		/// the WPF bar's Value is not set here.
		/// </summary>
		private void MyDgv_MouseWheel(object sender, MouseEventArgs e) {
			double newValue = CustomVerticalScroll.Value - (e.Delta * SystemInformation.MouseWheelScrollLines / 120);
			if(newValue < 0) {
				newValue = 0;
			}
			if(newValue > CustomVerticalScroll.Maximum) {
				newValue = CustomVerticalScroll.Maximum;
			}
			CustomVerticalScroll_Scroll(sender, new System.Windows.Controls.Primitives.ScrollEventArgs(System.Windows.Controls.Primitives.ScrollEventType.SmallIncrement, (int)newValue));
		}

		/// <summary>
		/// Mirrors scrolling done by the grid itself onto the WPF bars, converting the horizontal
		/// pixel offset to hundreds (offset 250 becomes 2.5). The inequality checks avoid writing a
		/// value the bar already holds.
		/// </summary>
		private void MyDgv_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e) {
			DataGridView customDgv = sender as DataGridView;
			if(e.ScrollOrientation == ScrollOrientation.VerticalScroll && (int)CustomVerticalScroll.Value != customDgv.FirstDisplayedScrollingRowIndex) {
				CustomVerticalScroll.Value = customDgv.FirstDisplayedScrollingRowIndex;
			}else if(e.ScrollOrientation == ScrollOrientation.HorizontalScroll && (int)Math.Round(CustomHorizontalScroll.Value * 100D) != customDgv.HorizontalScrollingOffset) {
				CustomHorizontalScroll.Value = customDgv.HorizontalScrollingOffset / 100D;
			}
		}

		private void MyDgv_Resize(object sender, EventArgs e) {
			ScrollsReinit();
		}

		/// <summary>
		/// Recomputes both bars from the grid's content. The vertical range counts rows that don't
		/// fit: 50 rows with 20 fully displayed gives Maximum 30 with one-row steps. The horizontal
		/// range is the overflow in pixels divided by 100: row headers 40 plus columns 960 in a
		/// 500-wide grid gives 500, so Maximum 5.0. A bar is shown only when there is overflow and
		/// IsScrollsVisible is true, and its Value is pulled down into the new range.
		/// </summary>
		private void ScrollsReinit() {
			int vertScrollCount = CustomDgv.Rows.Count - CustomDgv.DisplayedRowCount(false);
			if(vertScrollCount > 0) {
				if(CustomVerticalScroll.Visibility != (IsScrollsVisible ? Visibility.Visible : Visibility.Collapsed)) {
					CustomVerticalScroll.Visibility = IsScrollsVisible ? Visibility.Visible : Visibility.Collapsed;
				}
				if(CustomVerticalScroll.Value > vertScrollCount) {
					CustomVerticalScroll.Value = vertScrollCount;
				}
				CustomVerticalScroll.Maximum = vertScrollCount;
				CustomVerticalScroll.SmallChange = 1;
			}else {
				CustomVerticalScroll.Visibility = Visibility.Collapsed;
			}
			double horizScrollCount = CustomDgv.RowHeadersWidth + CustomDgv.Columns.GetColumnsWidth(DataGridViewElementStates.Visible) - CustomDgv.Width;
			if(horizScrollCount > 0) {
				horizScrollCount = horizScrollCount / 100D;
				if(CustomHorizontalScroll.Visibility != (IsScrollsVisible ? Visibility.Visible : Visibility.Collapsed)) {
					CustomHorizontalScroll.Visibility = IsScrollsVisible ? Visibility.Visible : Visibility.Collapsed;
				}
				if(CustomHorizontalScroll.Value > horizScrollCount) {
					CustomHorizontalScroll.Value = horizScrollCount;
				}
				// SmallChange is the average visible column width in hundreds of pixels, at least
				// 1: 960 pixels over 4 columns gives 2.4, so Left or Right moves about one column.
				double unitWidth = CustomDgv.Columns.GetColumnCount(DataGridViewElementStates.Visible) > 0 ? ((double)CustomDgv.Columns.GetColumnsWidth(DataGridViewElementStates.Visible) /
					CustomDgv.Columns.GetColumnCount(DataGridViewElementStates.Visible)) / 100D : 0;
				CustomHorizontalScroll.SmallChange = unitWidth > 1 ? unitWidth : 1;
				CustomHorizontalScroll.Maximum = horizScrollCount;
			}else {
				CustomHorizontalScroll.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// A new data source starts scrolled to the top with a range taken from the new rows; when
		/// the change comes through the DataSource property, ScrollsReinit runs afterwards and also
		/// sets visibility.
		/// </summary>
		private void MyDgv_DataSourceChanged(object sender, EventArgs e) {
			CustomVerticalScroll.Value = 0;
			CustomVerticalScroll.Maximum = CustomDgv.Rows.Count - CustomDgv.DisplayedRowCount(false);
		}

		/// <summary>
		/// Rounds the bar value to a row index and makes it the first displayed row; exceptions
		/// from setting the index are ignored.
		/// </summary>
		private void CustomVerticalScroll_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e) {
			try {
				CustomDgv.FirstDisplayedScrollingRowIndex = (int)Math.Round(e.NewValue);
			}catch(Exception) { }
		}

		/// <summary>
		/// The sender is the inner grid when called from the key handler; any other sender falls
		/// back to CustomDgv. A value of 3.456 rounds to an offset of 346 pixels, and errors are
		/// shown in a message box.
		/// </summary>
		private void CustomHorizontalScroll_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e) {
			try {
				DataGridView dgv = sender as DataGridView;
				if(dgv == null) {
					dgv = CustomDgv;
				}
				if(dgv.HorizontalScrollingOffset != (int)Math.Round(e.NewValue * 100D)) {
					dgv.HorizontalScrollingOffset = (int)Math.Round(e.NewValue * 100D);
				}
			}catch(Exception e1) {
				System.Windows.MessageBox.Show(e1.Message);
			}
		}

		/// <summary>
		/// Maps between a position among visible columns and a column index. Forward, it returns
		/// the index of the column at visible position newValue: with visibility [yes, no, yes,
		/// yes] and newValue 1 it returns 2. With inverse it counts visible columns up to index
		/// newValue, giving 1 for index 2. When newValue equals the horizontal Maximum, forward
		/// mode returns the last visible column's index.
		/// </summary>
		private int GetCorrectColumnNewValue(int newValue, bool inverse = false) {
			int retVal = -1;
			for(int i = 0; i < (!inverse ? CustomDgv.Columns.Count : newValue + 1); i++) {
				if(CustomDgv.Columns[i].Visible) {
					if(newValue != CustomHorizontalScroll.Maximum || inverse) {
						retVal++;
					}else {
						retVal = i;
					}
				}
				if(retVal == newValue && newValue != CustomHorizontalScroll.Maximum) {
					if(inverse) {
						break;
					}else {
						retVal = i; break;
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Suspends the inner grid's layout and stops scroll recalculation and width and display
		/// index forwarding; pair each call with ResumeLayout.
		/// </summary>
		public void SuspendLayout() {
			CustomDgv.SuspendLayout();
			IsLayoutSuspended = true;
		}

		/// <summary>
		/// Resumes and repaints the grid, then recomputes the bars once, since width and visibility
		/// changes made while suspended skipped it.
		/// </summary>
		public void ResumeLayout() {
			CustomDgv.ResumeLayout();
			CustomDgv.Invalidate();
			IsLayoutSuspended = false;
			ScrollsReinit();
		}
		/// <summary>
		/// Disposes the inner grid and then its WindowsFormsHost.
		/// </summary>
		public void Dispose() {
			CustomDgv.Dispose();
			WinFormHost.Dispose();
		}
    }
}
