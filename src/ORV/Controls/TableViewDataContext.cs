// Data context of the results table: the runs as a DataView, the column layout, and copy/CSV of what the grid shows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ORV.Controls.TableHelper;
using ORV.OResultData;
using ORV.Properties;

namespace ORV.Controls
{
	/// <summary>
	/// Owns the DataTable behind View; Dispose releases both the table and its view.
	/// </summary>
	public class TableViewDataContext : IDisposable
	{
		/// <summary>
		/// This column keeps each row's index in the source data even after the view is sorted.
		/// ToLines leaves it out of copy and CSV output.
		/// </summary>
		public static readonly string sRowID = "RowID";

		public TableInfo TableInfoObj { get; set; }
		public DataView View { get; private set; }
		public ORVViewModel OrvVM { get; private set; }
		public string[] Headers { get; private set; }

		/// <summary>
		/// Returns null for null data. Otherwise the columns are RowID followed by one double
		/// column per header: the first FuncNames.Length headers take function values, the rest
		/// take inputs.
		/// </summary>
		public static TableViewDataContext FromORSData(IORData data, ORVViewModel orvVM)
		{
			if (data == null)
				return null;
			string[] headers;
			Utils.ExtractHeaders(data, out headers);
			var table = new DataTable();
			table.Columns.Add(sRowID, typeof(int));
			foreach (var header in headers)
				table.Columns.Add(header, typeof(double));
			int countFuncs = data.FuncNames.Length;
			double[,] values = data.Value, inputs = data.Input;
			for (int row = 0; row < data.RowCount; row++)
			{
				var cells = new object[headers.Length + 1];
				cells[0] = row;
				for (int col = 0; col < headers.Length; col++)
					cells[col + 1] = col < countFuncs ? values[row, col] : inputs[row, col - countFuncs];
				table.Rows.Add(cells);
			}
			return new TableViewDataContext
			{
				OrvVM = orvVM,
				Headers = headers,
				View = table.DefaultView,
				TableInfoObj = TableInfo.LoadFromRegistry(Path.Combine(Settings.Default.RegMain, Settings.Default.RegTableInfo))
			};
		}

		public void Copy2ClipBoardAsText(DataGridView grid)
		{
			// Lines are tab-separated, and every line, including the last, ends with a newline.
			System.Windows.Clipboard.SetText(string.Concat(ToLines(grid, "\t").Select(line => line + Environment.NewLine)));
		}

		public void SaveAsCSV(string fileName, DataGridView grid)
		{
			// Semicolon-separated; WriteAllLines pulls the lazy ToLines sequence.
			File.WriteAllLines(fileName, ToLines(grid, ";"));
		}

		// The grid's visible columns in display order, header first; its rows are View's rows in View's (sorted) order.
		private IEnumerable<string> ToLines(DataGridView grid, string separator)
		{
			// Columns are filtered by header text and read through DataPropertyName. Values use
			// the invariant culture, so decimals always print with '.'.
			var columns = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible && c.HeaderText != sRowID).OrderBy(c => c.DisplayIndex).ToArray();
			yield return string.Join(separator, columns.Select(c => c.HeaderText));
			foreach (DataRowView row in View)
				yield return string.Join(separator, columns.Select(c => Convert.ToString(row[c.DataPropertyName], CultureInfo.InvariantCulture)));
		}

		public void Dispose()
		{
			View.Table.Dispose();
			View.Dispose();
		}
	}
}
