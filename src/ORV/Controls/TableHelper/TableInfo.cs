/*
 * Keeps one results table's column layout and sort order and moves it to and from a registry
 * section whose subkeys are named after the columns. TableInfo holds an ItemSelector per column,
 * in display order, and a SortHeader per sorted column. LoadFromRegistry builds both from the
 * subkeys, and SaveToRegistry renumbers columns by position before writing them back.
 * ItemSelector also picks a digit format from the column name and formats that column's cell
 * values with it, and DataGridRowToIndexConverter numbers grid rows from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows;
using BrineLia;
using ORV.Properties;

namespace ORV.Controls.TableHelper
{
	/// <summary>
	/// After SyncIndexColumns, each selector's RealIndex matches its position in ShowColumns;
	/// SortHeadersDefault tracks which sort entries are currently stored as the default.
	/// </summary>
	public class TableInfo : Notify// based on section in registry
	{
        public ObservableCollection<ItemSelector> ShowColumns { get; set; }
        public ObservableCollection<SortHeader> SortHeaders { get; set; }

        /// <summary>
        /// Holds the headers as loaded or as last saved as default; a default sort save walks this
        /// list to delete stored entries before it writes the current SortHeaders.
        /// </summary>
        public List<SortHeader> SortHeadersDefault = new List<SortHeader>();

        #region ctors
        public TableInfo()
        {
            ShowColumns = new ObservableCollection<ItemSelector>();
            SortHeaders = new ObservableCollection<SortHeader>();
        }
        /// <summary>
        /// Deep-copies every selector and header through their Copy methods, so editing the copy
        /// leaves the source untouched; a null collection in the source leaves the matching one
        /// empty.
        /// </summary>
        public TableInfo(TableInfo tableInfo)
        {
            ShowColumns = new ObservableCollection<ItemSelector>();
            SortHeaders = new ObservableCollection<SortHeader>();
            if (tableInfo.ShowColumns != null)
            {
                foreach (var item in tableInfo.ShowColumns)
                {
                    ShowColumns.Add(item.Copy());
                }
            }
            if (tableInfo.SortHeaders != null)
            {
                foreach (var item in tableInfo.SortHeaders)
                {
                    SortHeaders.Add(item.Copy());
                }
            }
            if (tableInfo.SortHeadersDefault != null)
            {

                foreach (var item in tableInfo.SortHeadersDefault)
                {
                    SortHeadersDefault.Add(item.Copy());
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets each column's RealIndex to its current position and returns true if any had
        /// differed. Example: stored indexes 0, 2, 1 become 0, 1, 2 and the result is true. IndexOf
        /// scans the list for every column, so the time grows with the square of the column count.
        /// </summary>
        public bool SyncIndexColumns()
        {
            var v = false;
            
            foreach (var col in ShowColumns)
            {
                if (!v)
                {
                    v = col.RealIndex != ShowColumns.IndexOf(col);
                }
                col.RealIndex = ShowColumns.IndexOf(col);
            }
            return v;
        }
        /// <summary>
        /// Restores stored RealIndex order, the reverse of SyncIndexColumns, and returns true when
        /// some stored index differed from its position. Example: positions 0, 1, 2 holding
        /// RealIndex 1, 0, 2 give a new order with the first two swapped. Columns left at -1 sort
        /// first. A new collection is assigned, rather than items being moved in the old one, and
        /// only when something changed.
        /// </summary>
        public bool ReorderColumnsByIndexes()
        {
            var v = false;
            var reordered = new ObservableCollection<ItemSelector>();
            foreach (var col in ShowColumns.OrderBy(c => c.RealIndex))
            {
                if (!v)
                {
                    v = col.RealIndex != ShowColumns.IndexOf(col);
                }
                reordered.Add(col);
            }

            if (v)
            {
                ShowColumns = reordered;
            }

            return v;
        }
        
        #region Load/save from registry

        /// <summary>
        /// Reads every subkey under path as one column. Each subkey always yields a selector, and
        /// yields a sort header only when a SelectedIndex value exists; sort headers keep subkey
        /// order. No subkeys leaves every collection empty.
        /// </summary>
        public static TableInfo LoadFromRegistry(string path)
        {
            var ti = new TableInfo();
            
            //read columns state
            string[] subKeys = null;

            RegHelpers.ReadRegistryKeysBySubPath(path, ref subKeys);
            if (subKeys != null)
            {
                var arr = new List<ItemSelector>();
                foreach (var val in subKeys)
                {
                    arr.Add(ItemSelector.LoadFromRegistry(path, val));
                    var sh = SortHeader.LoadFromRegistry(path, val);
                    if (sh != null)
                        ti.SortHeaders.Add(sh);
                }

                // Orders columns by their saved IndexView. Columns without one keep -1 and come
                // first, and equal indexes keep subkey order because OrderBy is stable.
                foreach (var item in arr.OrderBy(col => col.RealIndex))
                {
                    ti.ShowColumns.Add(item);
                }

                // Snapshot of the loaded sort entries, so a later default save knows which stored
                // values to remove.
                ti.SortHeadersDefault = ti.SortHeaders.ToList();

            }

            return ti;
        }
        /// <summary>
        /// Column position and width are always written; visibility and digit format are written
        /// only when asDefaultView is set. Sorting is written only with asDefaultSorting: removable
        /// previous defaults are deleted first, and then the current headers become the new default
        /// list and are written. Without that flag, the sort order on screen is not persisted.
        /// </summary>
        public void SaveToRegistry(string path, bool asDefaultView, bool asDefaultSorting)
        {
            //save column state
            SyncIndexColumns();
            // SyncIndexColumns has just renumbered RealIndex, so the IndexView written here
            // matches the current column order.
            foreach (var column in this.ShowColumns)
            {
                column.SaveToRegistry(path, asDefaultView);
            }

            //save sort state
            if (asDefaultSorting)
            {
                //remove currently added sort headers
                foreach (var sortHeader in this.SortHeadersDefault)
                {
                    //rem from registry      
                    if (sortHeader.CanRemove)
                        sortHeader.SaveToRegistry(path, true);
                }

                // The snapshot is taken before writing, so the next default save removes exactly
                // the entries written below.
                this.SortHeadersDefault = this.SortHeaders.ToList();

                foreach (var sortHeader in this.SortHeaders)
                {
                    sortHeader.SaveToRegistry(path, false);
                }
            }
        }
        #endregion



        /// <summary>
        /// Returns positions counted among columns whose RealIndex is 0 or more, sorted by
        /// RealIndex, not positions in ShowColumns. Example: RealIndex -1, 0, 1, 2 with the columns
        /// at 0 and 2 checked gives {0, 2}; the -1 column is skipped even if it is checked.
        /// </summary>
        public List<int> GetShowIndexColumnsVisible()
        {
            var res = new List<int>();
            var cols = ShowColumns.Where(c => c.RealIndex > -1).OrderBy(r => r.RealIndex).ToArray();
            for (int index = 0; index < cols.Length; index++)
            {
                if (cols[index].IsChecked)
                {
                    res.Add(index);
                }
            }
            return res;
        }
        public TableInfo Copy()
        {
            return new TableInfo(this);
        }

    }

    /// <summary>
    /// Name serves both as the registry subkey and as the text matched to choose default formats,
    /// so it must be set before CountSymbols or Range is read.
    /// </summary>
    public class ItemSelector : Notify
    {
        string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }

        bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnPropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// Initial value of columns indexes for each item. Should not be changed by code.
        /// -1 if column is invisible.
        /// </summary>
        public int RealIndex
        {
            get { return _realIndex; }
            set { _realIndex = value; }
        }
        private int _realIndex = -1;

        /// <summary>
        /// Null until a format is assigned or first read; the getter then fills it from the
        /// name-based default.
        /// </summary>
        EDigitFormatType? _countSymbols;
        public EDigitFormatType CountSymbols
        {
            get
            {
                if (!_countSymbols.HasValue)
                {
                    EDigitFormatType[] range;
                    _countSymbols = GetCountSymbolsDefault(Name, out range);
                }
                return _countSymbols.Value;
            }
            set
            {
                _countSymbols = value;
                OnPropertyChanged(() => CountSymbols);
                OnPropertyChanged(() => SelectedRangeIndex);
            }
        }

        /// <summary>
        /// Maps CountSymbols to its position in Range and back. Example: for a "Net Profit" column
        /// Range is D0 to D6, so D2 reads as 2 and setting 4 selects D4. A format outside Range
        /// reads as -1. An index outside Range, such as -1 from a list clearing its selection,
        /// changes nothing and only re-raises the notification, so bound views reread the current value.
        /// </summary>
        public int SelectedRangeIndex
        {
            get
            {
                if (Range == null || !Range.Contains(CountSymbols))
                    return -1;
                return Range.Select((v, i) => new { val = v, idx = i }).Single(v => v.val == CountSymbols).idx;
            }
            set
            {
                if (Range != null && value >= 0 && value < Range.Length)
                {
                    CountSymbols = Range[value];
                }
                else
                    OnPropertyChanged(() => SelectedRangeIndex);
            }
        }

        /// <summary>
        /// кол-во знаков после запятой, полученное из количества знаков в символе
        /// </summary>
        public int CountSymbolsHelper { get; set; }

        /// <summary>
        /// Get all avaliable count of simbols for type digit format
        /// </summary>
        public EDigitFormatType[] Range
        {
            get
            {
                // Computed once from Name on first read and then cached. The default format
                // returned alongside is discarded, and a later Name change does not refresh the
                // cache.
                if (_range == null)
                {
                    GetCountSymbolsDefault(Name, out _range);
                }
                return _range;
            }
        }

        /// <summary>
        /// Get all avaliable count of simbols for type digit format
        /// </summary>
        public string[] RangeStr
        {
            get
            {
                // Entries follow Range order, so position i here matches SelectedRangeIndex i.
                return Range.Select(r => r.ToFormatViewValue()).ToArray();
            }
        }

        EDigitFormatType[] _range;

        int _Width;
        public int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }


        #region ctors
        public ItemSelector()
        {

        }
        /// <summary>
        /// Reading CountSymbols through the getter fixes a lazily chosen default on the copy. Range
        /// is not copied and is rebuilt from Name when first read.
        /// </summary>
        public ItemSelector(ItemSelector itemSelector)
        {
            Name = itemSelector.Name;
            IsChecked = itemSelector.IsChecked;
            CountSymbols = itemSelector.CountSymbols;
            Width = itemSelector.Width;
            RealIndex = itemSelector.RealIndex;
            CountSymbolsHelper = itemSelector.CountSymbolsHelper;
        }
        #endregion ctors

        #region Copy

        public ItemSelector Copy()
        {
            return new ItemSelector(this);
        }

        #endregion

        #region Statics

        /// <summary>
        /// Picks a default format and an allowed list by case-sensitive substring match on the
        /// header; the first matching group wins. Profit, loss, drawdown and ratio headers get D2
        /// with D0 to D6. Trade and bar counts get D0 with D0 to D6. "% Profitable" gets Percent
        /// with Percent and D2 to D6. Anything else gets Auto with Auto and D0 to D10.
        /// </summary>
        public static EDigitFormatType GetCountSymbolsDefault(string header, out EDigitFormatType[] range)
        {
            var res = EDigitFormatType.Auto;
            range = new[] { EDigitFormatType.Auto, EDigitFormatType.D0, EDigitFormatType.D1, EDigitFormatType.D2, EDigitFormatType.D3, EDigitFormatType.D4, EDigitFormatType.D5, EDigitFormatType.D6, EDigitFormatType.D7, EDigitFormatType.D8, EDigitFormatType.D9, EDigitFormatType.D10 };
            if (header.Contains("Net Profit") || header.Contains("Gross Profit") || header.Contains("Gross Loss") || header.Contains("Avg Trade") || header.Contains("Avg Winning Trade") || header.Contains("Avg Losing Trade") || header.Contains("Max Intraday Drawdown") || header.Contains("Win Loss Ratio") || header.Contains("Profit Factor") || header.Contains("Return on Account"))
            {
                res = EDigitFormatType.D2;
                range = new[] { EDigitFormatType.D0, EDigitFormatType.D1, EDigitFormatType.D2, EDigitFormatType.D3, EDigitFormatType.D4, EDigitFormatType.D5, EDigitFormatType.D6 }; ;
            }
            else
                if (header.Contains("Total Trades") || header.Contains("Winning Trades") || header.Contains("Losing Trades") || header.Contains("Max Consecutive Winners") || header.Contains("Max Consecutive Losers") || header.Contains("Avg Bars in Winner") || header.Contains("Avg Bars in Loser"))
                {
                    res = EDigitFormatType.D0;
                    range = new[] { EDigitFormatType.D0, EDigitFormatType.D1, EDigitFormatType.D2, EDigitFormatType.D3, EDigitFormatType.D4, EDigitFormatType.D5, EDigitFormatType.D6 };
                }
                else
                    if (header.Contains("% Profitable"))
                    {
                        res = EDigitFormatType.Percent;
                        range = new[] { EDigitFormatType.Percent, EDigitFormatType.D2, EDigitFormatType.D3, EDigitFormatType.D4, EDigitFormatType.D5, EDigitFormatType.D6 };
                    }
            return res;
        }
        #endregion

        /// <summary>
        /// Turns CountSymbols into a count of decimal places, then formats any value whose text
        /// parses as a double with the current culture's N pattern, group separators included.
        /// Example: D2 and 1234.5 give 1,234.50 under an English culture. Percent uses 2 places and
        /// appends a space and the DigitFormat_Percent text, and Auto uses CountSymbolsHelper. NaN
        /// shows as "-". Unparsable text, an unlisted format or a negative helper count returns the
        /// value's own text. val must not be null.
        /// </summary>
        public string GetValueToStringFormat(object val)
        {
            int c = -1; double val2 = -1; string mod = "";
            switch (CountSymbols)
            {
                case EDigitFormatType.Percent:
                    c = 2;
                    mod = string.Format(" {0}", Resources.DigitFormat_Percent);
                    break;
                case EDigitFormatType.Auto:
                    c = CountSymbolsHelper;
                    break;
                case EDigitFormatType.Currency:
                    c = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits;
                    break;
                case EDigitFormatType.D0:
                    c = 0;
                    break;
                case EDigitFormatType.D1:
                    c = 1;
                    break;
                case EDigitFormatType.D2:
                    c = 2;
                    break;
                case EDigitFormatType.D3:
                    c = 3;
                    break;
                case EDigitFormatType.D4:
                    c = 4;
                    break;
                case EDigitFormatType.D5:
                    c = 5;
                    break;
                case EDigitFormatType.D6:
                    c = 6;
                    break;
                case EDigitFormatType.D7:
                    c = 7;
                    break;
                case EDigitFormatType.D8:
                    c = 8;
                    break;
                case EDigitFormatType.D9:
                    c = 9;
                    break;
                case EDigitFormatType.D10:
                    c = 10;
                    break;
            }
            
            if (c > -1 && double.TryParse(val.ToString(), out val2))
            {
                if (double.IsNaN(val2))
                {
                    return "-";
                }
                if (Range.Contains(EDigitFormatType.Currency))
                {
                    return val2.ToString(string.Format("N{0}", c), System.Globalization.CultureInfo.CurrentCulture);
                }
                return string.Format("{0}{1}", val2.ToString(string.Format("N{0}", c), System.Globalization.CultureInfo.CurrentCulture), mod);
            }
            else
            {
                return val.ToString();
            }
        }

        #region Load/save from registry

        /// <summary>
        /// IndexView and Width are always written under path\Name, while Visible ("1" or "0") and
        /// Digits are written only when isAll is set. RealIndex is written as it stands, so callers
        /// renumber first, as TableInfo.SaveToRegistry does.
        /// </summary>
        public void SaveToRegistry(string path, bool isAll)
        {
            if (isAll)
            {
                RegHelpers.SaveRegistryString(string.Format(@"{0}\{1}", path, Name), "Visible", IsChecked ? "1" : "0");
                RegHelpers.SaveRegistryString(string.Format(@"{0}\{1}", path, Name), "Digits", this.CountSymbols.ToRegValue());
            }
            RegHelpers.SaveRegistryString(string.Format(@"{0}\{1}", path, Name), "IndexView", RealIndex.ToString());
            RegHelpers.SaveRegistryString(string.Format(@"{0}\{1}", path, Name), "Width", Width.ToString());
        }
        /// <summary>
        /// Reads one column from path\name with fallbacks: no Visible means visible, a missing or
        /// unparsable Digits gives the name-based default, no Width leaves 0 and no IndexView
        /// leaves -1. A Width or IndexView that is not an integer becomes 0, because TryParse sets
        /// its output to 0 on failure.
        /// </summary>
        public static ItemSelector LoadFromRegistry(string path, string name)
        {
            var res = new ItemSelector() { Name = name };

            string val = "";
            var subPath = "";
            try
            {
                // Path.Combine throws on characters that are not allowed in file paths, which
                // registry key names may contain, so the catch joins the parts with a backslash
                // itself.
                subPath = System.IO.Path.Combine(path, name);
            }
            catch (Exception)
            {
                subPath = string.Format(@"{0}\{1}", path, name);
            }

            if (RegHelpers.ReadRegistryString(subPath, "Visible", ref val))
            {
                // Any stored value other than "1" hides the column.
                res.IsChecked = val == "1";
            }
            else
            {
                res.IsChecked = true;
            }
            var cs = EDigitFormatType.Auto;
            EDigitFormatType[] range;

            if (RegHelpers.ReadRegistryString(subPath, "Digits", ref val) && Utils.FromRegValue(val, out cs))
            {
                res.CountSymbols = cs;
            }
            else
            {
                res.CountSymbols = GetCountSymbolsDefault(name, out range);
            }

            if (RegHelpers.ReadRegistryString(subPath, "Width", ref val))
            {
                int c = 0;
                int.TryParse(val, out c);
                res.Width = c;
            }
            if (RegHelpers.ReadRegistryString(subPath, "IndexView", ref val))
            {
                int c = 0;
                int.TryParse(val, out c);
                res.RealIndex = c;
            }
            return res;
        }
        #endregion
    }

    /// <summary>
    /// Direction is stored as SelectedIndex: 0 for ascending, 1 for descending. Equals and
    /// GetHashCode use Name only, so two headers on the same column compare equal whatever their
    /// direction. Name must be non-null before hashing.
    /// </summary>
    public class SortHeader : Notify
    {
        string _name;
        /// <summary>
        /// Сomlumns name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Only headers with this flag set have their stored SelectedIndex deleted during a default
        /// sort save.
        /// </summary>
        public bool CanRemove;

        public ListSortDirection Direction { get; set; }

        /// <summary>
        /// See comboBox SelectedIdex
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return Direction == ListSortDirection.Ascending ? 0 : 1;
            }
            // Any value other than 0 means Descending, so 1, 2 and -1 all read back as 1.
            set
            {
                Direction = value == 0 ? ListSortDirection.Ascending : ListSortDirection.Descending;
            }
        }

        #region ctors
        public SortHeader()
        {

        }
        public SortHeader(SortHeader sortHeader)
        {
            Name = sortHeader.Name;
            Direction = sortHeader.Direction;
            CanRemove = sortHeader.CanRemove;
        }
        #endregion

        public override bool Equals(object obj)
        {
            var sh = obj as SortHeader;
            if (sh == null)
                return false;
            return sh.Name == this.Name;
        }
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        /// <summary>
        /// Touches only the SelectedIndex value under path\Name, writing it or deleting it; the
        /// column's other values are left as they are.
        /// </summary>
        public void SaveToRegistry(string path, bool isRemove)
        {
            var subPath = string.Format(@"{0}\{1}", path, Name);
            if (!isRemove)
            {
                RegHelpers.SaveRegistryString(subPath, "SelectedIndex", SelectedIndex.ToString());
            }
            else
            {
                RegHelpers.RemoveRegistryKey(subPath, "SelectedIndex");
            }
        }

        /// <summary>
        /// Returns null when no SelectedIndex is stored, which is how the table loader tells sorted
        /// columns from unsorted ones. A non-integer value parses to 0 and so means ascending.
        /// </summary>
        public static SortHeader LoadFromRegistry(string path, string name)
        {
            var res = new SortHeader() { Name = name };

            string val = "";
            var subPath = "";
            try
            {
                subPath = System.IO.Path.Combine(path, name);
            }
            catch (Exception)
            {
                subPath = string.Format(@"{0}\{1}", path, name);
            }
            if (RegHelpers.ReadRegistryString(subPath, "SelectedIndex", ref val))
            {
                int c = 0;
                int.TryParse(val, out c);
                res.SelectedIndex = c;
            }
            else
            {
                return null;
            }
            return res;
        }

        public SortHeader Copy()
        {
            return new SortHeader(this);
        }
        
    }

    /// <summary>
    /// Yields a 1-based row number for a multi-binding whose first value is the row's DataRowView
    /// and whose second is the DataGrid; the third item gives 3. Other inputs give 0. A row missing
    /// from Items also gives 0, since IndexOf returns -1 and one is added. Each call scans Items.
    /// </summary>
    class DataGridRowToIndexConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length >= 2)
            {
                var row = values[0] as System.Data.DataRowView;
                var dataGrid = values[1] as System.Windows.Controls.DataGrid;

                if (row != null && dataGrid != null)
                {
                    var ind = dataGrid.Items.IndexOf(row);
                    return ind + 1;
                }
            }
            return 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
