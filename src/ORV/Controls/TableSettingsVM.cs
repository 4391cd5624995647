/*
 * View model that offers the headers not yet used for sorting. UnUsedHeaders is computed from the
 * full header list minus TableInfoObj.SortHeaders. Nothing watches SortHeaders, so UpdateCombo
 * must be called after it changes to refresh bound lists.
 */
using ORV.Controls.TableHelper;
using System.Linq;

namespace ORV.Controls
{
	public class TableSettingsVM:BrineLia.BaseViewModel
	{
		private string[] _headers;
		public TableInfo TableInfoObj {get;set;}
		/// <summary>
		/// Reads SortHeaders each time; the setter ignores its value and only re-notifies.
		/// </summary>
		public bool HaveItems { get { return TableInfoObj.SortHeaders.Count > 0; } set { OnPropertyChanged(() => HaveItems); } }
		public string[] UnUsedHeaders
		{
			get
			{
				var existingHeaders = from item in TableInfoObj.SortHeaders select item.Name;
				// Except keeps the order of _headers and also drops duplicate header names.
				var unUsed = _headers.Except(existingHeaders);
				return unUsed.ToArray();
			}
		}

	public TableSettingsVM(string[] headers, TableInfo tableInfo)
	: base(null)
	{
		_headers = headers;
		TableInfoObj = tableInfo;

	}

	public void UpdateCombo()
	{
		OnPropertyChanged(() => UnUsedHeaders);
	}

	public override void Dispose()
	{
	}
	}
}
