/*
 * A Windows Forms DataGridView in virtual mode that paints every cell itself, including headers
 * and the corner cell. It fills cell backgrounds, draws thin bottom and right grid lines in
 * GridLinesColor, draws gradient separators in the headers, and writes 1-based row numbers into
 * the row header. The mouse overrides record where a button went down. On a left press on a column
 * header they snapshot that header cell into a bitmap, which cell painting then draws following
 * the mouse X until button-up disposes it. Data cell colours can come from DataContext when it
 * implements ICustomDataGridView.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Point = System.Drawing.Point;
using FontStyle = System.Drawing.FontStyle;

namespace BrineLia.MiveMex
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CustomDataGridView : DataGridView
    {
        public Action ScrollChanged { get; set; }

        private Color _gridLinesColor = Color.LightGray;
        public Color GridLinesColor
        {
            get { return _gridLinesColor; }
            set { _gridLinesColor = value; }
        }

        /// <summary>
        /// Read only during cell painting, and used only when it implements ICustomDataGridView.
        /// </summary>
        public object DataContext { get; set; }

        /// <summary>
        /// When false, data cells use DefaultCellStyle.BackColor even if DataContext supplies
        /// colours.
        /// </summary>
        private bool _isCellColored = true;

        public bool IsCellColored
        {
            get { return _isCellColored; }
            set { _isCellColored = value; }
        }

        /// <summary>
        /// When false, RowPostPaint draws no row numbers even though the row header stays visible.
        /// </summary>
        private bool _isRowHeaderTextVisible = true;
        public bool IsRowHeaderTextVisible
        {
            get { return _isRowHeaderTextVisible; }
            set { _isRowHeaderTextVisible = value; }
        }

        /// <summary>
        /// Set on the first Resize, so the column auto-size reset there runs only once.
        /// </summary>
        private bool isResizeInit = false;

        private SynchronizationContext syncContext { get; set; }

        public CustomDataGridView()
            : base()
        {
            syncContext = SynchronizationContext.Current;
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            // In virtual mode the grid obtains cell values through events instead of storing them
            // itself.
            this.VirtualMode = true;

            InitDefault();
            // The cell painting handler marks every cell as handled, so it fully replaces the
            // grid's own cell drawing.
            this.CellPainting += MyDataGridView_CellPainting;
            this.RowPostPaint += MyDataGridView_RowPostPaint;
            this.Resize += MyDataGridView_Resize;
        }

        private void InitDefault()
        {
            this.AutoGenerateColumns = true;
            this.AllowUserToOrderColumns = true;
            this.AllowUserToResizeColumns = true;
            this.AllowUserToResizeRows = false;
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.MultiSelect = false;
            this.BorderStyle = BorderStyle.None;
            this.ScrollBars = ScrollBars.None;
            this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            this.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
            this.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            this.RowHeadersDefaultCellStyle.BackColor = Color.White;
            this.RowHeadersDefaultCellStyle.SelectionBackColor = Color.LightGray;
            this.RowHeadersDefaultCellStyle.SelectionForeColor = Color.Black;

            this.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            RowHeadersDefaultCellStyle.Padding = new Padding(RowHeadersWidth);

            this.BackgroundColor = Color.White;
            this.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            this.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            this.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.EnableResizing;
        }

        /// <summary>
        /// Drag state shared by the mouse overrides and CellPainting. MouseDownColumnIndex of -1 or
        /// a Point.Empty MouseDownPoint means no column drag is in progress.
        /// </summary>
        private Point MouseDownPoint { get; set; }
        private Point MouseMoveDownCellCorrectPoint { get; set; }
        private int MouseDownColumnIndex { get; set; }
        private int MouseDownRowIndex { get; set; }
        private Point MouseMovePoint { get; set; }
        private Image MouseDownColumnImage { get; set; }

        /// <summary>
        /// Renders the whole control into a full-size bitmap, then copies just rect into a new
        /// bitmap of rect's size at 0,0. For example, rect (40,0,80,22) yields an 80×22 image taken
        /// from x 40 to 119. The full-size bitmap is disposed here, but the caller owns the
        /// returned one.
        /// </summary>
        private Bitmap GetBitmapByRectangle(Rectangle rect)
        {
            Bitmap grdBmp = new Bitmap(this.Width, this.Height);
            this.DrawToBitmap(grdBmp, new Rectangle(0, 0, this.Width, this.Height));
            Bitmap croppedBitmap = new Bitmap(rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(croppedBitmap))
                g.DrawImage(grdBmp, 0, 0, rect, GraphicsUnit.Pixel);
            grdBmp.Dispose();
            return croppedBitmap;
        } 

        protected override void OnMouseDown(MouseEventArgs e)
        {
            try
            {
                var hti = this.HitTest(e.X, e.Y);
                this.MouseDownPoint = new Point(e.X, e.Y);
                // Offset of the click inside its cell. A click at X=130 in a column starting at
                // ColumnX=100 gives 30, so the snapshot is later drawn at mouseX−30 and stays
                // under the same grip point.
                this.MouseMoveDownCellCorrectPoint = new Point(e.X - hti.ColumnX, e.Y - hti.RowY);
                this.MouseDownColumnIndex = hti.ColumnIndex;
                this.MouseDownRowIndex = hti.RowIndex;
                // отработка перетаскивания столбца
                if (hti.Type == DataGridViewHitTestType.ColumnHeader && (e.Button & MouseButtons.Left) == MouseButtons.Left &&
                    this.AllowUserToOrderColumns)
                {
                    // берём image snapshot столбца
                    var r = this.GetCellDisplayRectangle(this.MouseDownColumnIndex, this.MouseDownRowIndex, true);

                    this.MouseDownColumnImage = GetBitmapByRectangle(r);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                base.OnMouseDown(e);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                // Only the position is stored; no repaint is requested here, so the drag image
                // moves only when cells are painted again.
                this.MouseMovePoint = new Point(e.X, e.Y);
            }
            catch (Exception)
            {
            }
            finally
            {
                base.OnMouseMove(e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            try
            {
                // Clearing these and disposing the snapshot stops CellPainting from drawing the
                // drag image. MouseMovePoint and MouseDownRowIndex keep their last values.
                this.MouseDownPoint = Point.Empty;
                this.MouseMoveDownCellCorrectPoint = Point.Empty;
                this.MouseDownColumnIndex = -1;
                this.MouseDownColumnImage?.Dispose();
                this.MouseDownColumnImage = null;
            }
            catch (Exception)
            {
            }
            finally
            {
                base.OnMouseUp(e);
            }
        }

        /// <summary>
        /// Only the first Resize forces AutoSizeColumnsMode back to None; later resizes do nothing.
        /// </summary>
        private void MyDataGridView_Resize(object sender, EventArgs e)
        {
            if (!isResizeInit)
            {
                this.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                this.isResizeInit = true;
            }
        }

        /// <summary>
        /// Writes the 1-based row number centred in the row header. For row index 99 the text is
        /// "100", and if it measures 24 px while RowHeadersWidth is 20, the header grows to 34. The
        /// width only ever grows, never shrinks.
        /// </summary>
        private void MyDataGridView_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            if (RowHeadersVisible && IsRowHeaderTextVisible)
            {
                var gridView = sender as DataGridView;
                var rowIdx = (e.RowIndex + 1).ToString();
                var centerFormat = new StringFormat()
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };

                var size = TextRenderer.MeasureText(rowIdx, this.Font);
                if (gridView.RowHeadersWidth < size.Width + 10)
                {
                    gridView.RowHeadersWidth = size.Width + 10;
                }

                var headerBounds = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, gridView.RowHeadersWidth,
                    e.RowBounds.Height);
                var font = this.Font;

                // With full-row selection, the first cell's Selected state stands for the whole
                // row, which is then numbered in bold.
                if (this[0, e.RowIndex].Selected)
                {
                    font = new Font(this.Font.FontFamily, this.Font.Size, FontStyle.Bold);
                }
                e.Graphics.DrawString(rowIdx, font, SystemBrushes.ControlText, headerBounds, centerFormat);
                centerFormat.Dispose();
                // Only the bold font created above is disposed; the control's own Font is left
                // alone.
                if (font != this.Font)
                    font.Dispose();
            }
        }

        private void MyDataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            using (Pen gridLinesPen = new Pen(this.GridLinesColor, 0.5f))
            {
                // Right and bottom are pulled in by 1 so lines stay inside the cell. Bounds
                // (0,0,100,22) give a right edge at x=99 and a bottom edge at y=21.
                Point ptTopLeft = new Point(e.CellBounds.Left, e.CellBounds.Top),
                ptTopRight = new Point(e.CellBounds.Right - 1, e.CellBounds.Top),
                ptBottomRight = new Point(e.CellBounds.Right - 1, e.CellBounds.Bottom - 1),
                ptBottomLeft = new Point(e.CellBounds.Left, e.CellBounds.Bottom - 1);
                // Local and false on each call, so at most one branch fills the cell. The corner
                // cell (-1,-1) is filled by the column-header branch, and the row-header branch
                // then only draws its lines. Because of that, this[0, e.RowIndex] below is never
                // read with row -1.
                bool isPainted = false;
                if (e.ColumnIndex > -1 & e.RowIndex > -1)
                {
                    // Default parts are painted first and then covered by the fill below. Cell
                    // text comes back through PaintContent at the end.
                    e.Paint(e.ClipBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.ContentBackground |
                    DataGridViewPaintParts.ContentForeground | DataGridViewPaintParts.ErrorIcon | DataGridViewPaintParts.Focus |
                    DataGridViewPaintParts.SelectionBackground);

                    ICustomDataGridView cdg = DataContext as ICustomDataGridView;

                    if (!isPainted)
                    {
                        isPainted = true;
                        // Colour choice: a selected cell gets SelectionBackColor. Otherwise, when
                        // DataContext is an ICustomDataGridView and IsCellColored is true, the
                        // colour comes from GetBackColor with the column's Name. Otherwise
                        // DefaultCellStyle.BackColor is used.
                        using (Brush bdefault = new SolidBrush(this[e.ColumnIndex, e.RowIndex].Selected == true ? DefaultCellStyle.SelectionBackColor
                            : (cdg != null && IsCellColored) ? cdg.GetBackColor(Columns[e.ColumnIndex].Name) : DefaultCellStyle.BackColor))
                        {
                            e.Graphics.FillRectangle(bdefault, e.CellBounds);
                        }
                    }

                    // Each cell draws only its bottom and right edges, so neighbouring cells
                    // together form the grid without doubled lines.
                    e.Graphics.DrawLine(gridLinesPen, ptBottomRight, ptBottomLeft);
                    e.Graphics.DrawLine(gridLinesPen, ptBottomRight, ptTopRight);
                }
                if (e.RowIndex == -1)
                {
                    if (!isPainted)
                    {
                        isPainted = true;
                        using (Brush bdefault = new SolidBrush(ColumnHeadersDefaultCellStyle.BackColor))
                        {
                            e.Graphics.FillRectangle(bdefault, e.CellBounds);
                        }
                    }

                    if (e.ColumnIndex > -1)
                    {
                        e.Graphics.DrawLine(gridLinesPen, ptBottomRight, ptBottomLeft);
                    }

                    // The vertical header separator fades from GridLinesColor at y=1.5×bottom to
                    // the header colour at y=0. With bottom at 21, the gradient starts at y=31, so
                    // the line is about two-thirds grid colour at its foot and pure header colour
                    // at the top.
                    using (var b = new LinearGradientBrush(new Point(0, (int)(ptBottomRight.Y * 1.5)), new Point(0, 0), this.GridLinesColor, ColumnHeadersDefaultCellStyle.BackColor))
                    {
                        using (var pen = new Pen(b))
                        {
                            e.Graphics.DrawLine(pen, ptBottomRight, ptTopRight);
                        }
                    }
                }
                if (e.ColumnIndex == -1)
                {
                    if (!isPainted)
                    {
                        isPainted = true;
                        using (Brush bdefault = new SolidBrush(!(this[0, e.RowIndex].Selected) ? RowHeadersDefaultCellStyle.BackColor : RowHeadersDefaultCellStyle.SelectionBackColor))
                        {
                            e.Graphics.FillRectangle(bdefault, e.CellBounds);
                        }
                    }

                    if (e.RowIndex > -1)
                    {
                        e.Graphics.DrawLine(gridLinesPen, ptBottomRight, ptTopRight);
                    }
                    // This is the horizontal counterpart for the row header. The bottom line fades
                    // from GridLinesColor at x=1.5×right to the column-header back colour at x=−1,
                    // going lighter toward the left.
                    using (var b = new LinearGradientBrush(new Point((int)(ptBottomRight.X * 1.5), 0), new Point(-1, 0), this.GridLinesColor, ColumnHeadersDefaultCellStyle.BackColor))
                    {
                        using (var pen = new Pen(b))
                        {
                            e.Graphics.DrawLine(pen, ptBottomRight, ptBottomLeft);
                        }
                    }

                }
                // Content is painted after all fills and lines, so values and header text stay on
                // top.
                e.PaintContent(e.ClipBounds);
                // рисуем перетаскивание столбца

                if (this.MouseDownColumnIndex > -1 && this.MouseDownPoint != Point.Empty && this.MouseMovePoint != Point.Empty && this.MouseDownColumnImage != null)
                {
                    e.Graphics.DrawImage(this.MouseDownColumnImage, new Point(this.MouseMovePoint.X - this.MouseMoveDownCellCorrectPoint.X, 0));
                }
                // Marking the event handled suppresses the grid's default painting of this cell.
                e.Handled = true;
            }
        }
    }
}
