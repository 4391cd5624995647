/*
 * Shared helpers. They produce temporary file paths, compare doubles with a fixed tolerance,
 * release COM references, build column headers from result data, show or hide a toolbar's overflow
 * area, and convert EDigitFormatType to and from its stored string and display text. ToRegValue
 * and FromRegValue form a round trip: FromRegValue tries every enum value and accepts the first
 * one whose ToRegValue matches case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ORV
{
	public enum EDigitFormatType { Auto, Currency, Percent, D0, D1, D2, D3, D4, D5, D6, D7, D8, D9, D10 }

	static class Utils
	{
		/// <summary>
		/// GetTempFileName creates an empty file, which is deleted at once. Each read therefore
		/// yields a new unique path that does not exist yet.
		/// </summary>
		public static string TempFileName
		{
			get
			{
				var fileName = System.IO.Path.GetTempFileName();
				System.IO.File.Delete(fileName);
				return fileName;
			}
		}

		public static double Epsilon { get { return 1e-10; } }

		static double delta(double lv, double rv)
		{
			return rv <= lv ? (lv - rv) : (rv - lv);
		}

		/// <summary>
		/// The comparison uses an absolute tolerance: 1.0 and 1.0 + 5e-11 are equal, while values
		/// 1e-10 or more apart are not, whatever their magnitude.
		/// </summary>
		public static bool Equals(double left, double right)
		{
		
			return Math.Abs(left - right) < Epsilon;
		}

		public static void ReleaseComRef<T>(T _ptr)
		{
			// Nulls and non-COM objects are ignored, so any value can be passed.
			if(!object.ReferenceEquals(null,_ptr) && System.Runtime.InteropServices.Marshal.IsComObject(_ptr))
				System.Runtime.InteropServices.Marshal.ReleaseComObject(_ptr);
		}
		/// <summary>
		/// This overload also resets the caller's variable to its default after release.
		/// </summary>
		public static void ReleaseComRef<T>(ref T _ptr)
		{
			ReleaseComRef<T>(_ptr);
			_ptr = default(T);
		}

		/// <summary>
		/// Headers are indexed with function columns first and input columns after them. With
		/// indexCols set, only the listed indices are kept, in column order rather than in the
		/// array's order. For example, 2 functions, 3 inputs and indexCols {4, 0} give [function 0,
		/// input 2].
		/// </summary>
		public static void ExtractHeaders(OResultData.IORData data, out string[] mHeaders, int[] indexCols = null)
{
    int countFuncNames = data.FuncNames.Length;
    int countColumn = countFuncNames + data.InputNames.Length;
    List<string> mTempHeaders = new List<string>();
    for (int i = 0; i < countColumn; i++)
    {
        if (indexCols == null || indexCols.Contains(i))
        {
            if (i < countFuncNames)
            {
							string name = data.FuncNames[i];
							name = name.Replace('/',' ');
							mTempHeaders.Add(name);
            }
            else
            {
                var index = i - countFuncNames;
				mTempHeaders.Add(data.SignalInputNames[index]);
            }
        }
    }
    mHeaders = mTempHeaders.ToArray();
}

		/// <summary>
		/// Выполняется при изменении состояния скрытия элементов содержащихся на панели инструментов 
		/// </summary>
		/// <param name="sender">Панель инструментов, на которой происходят изменения свойств элементов</param>
		public static void _overflow_check(System.Object sender)
		{
			// Получение панели инструментов
			System.Windows.Controls.ToolBar toolBar = sender as System.Windows.Controls.ToolBar;

			// Получить шаблонный объект с именем OverflowGrid
			System.Windows.FrameworkElement overflowGrid =
			toolBar.Template.FindName("OverflowGrid", toolBar) as System.Windows.FrameworkElement;

			// Если шаблонный объект получен
			if (overflowGrid != null)
			{
				// В зависимости от наличия скрытых элементов установить его видимость
				overflowGrid.Visibility = toolBar.HasOverflowItems ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Currency and Auto are stored under their enum names, Percent as "%", and D0 to D10 as
		/// their digit count. Any other value throws NotSupportedException.
		/// </summary>
		public static string ToRegValue(this EDigitFormatType type)
		{
			switch(type)
			{
				case EDigitFormatType.Currency:
					return EDigitFormatType.Currency.ToString();
				case EDigitFormatType.Auto:
					return EDigitFormatType.Auto.ToString();
				case EDigitFormatType.Percent:
					return "%";
				case EDigitFormatType.D0:
					return "0";
				case EDigitFormatType.D1:
					return "1";
				case EDigitFormatType.D2:
					return "2";
				case EDigitFormatType.D3:
					return "3";
				case EDigitFormatType.D4:
					return "4";
				case EDigitFormatType.D5:
					return "5";
				case EDigitFormatType.D6:
					return "6";
				case EDigitFormatType.D7:
					return "7";
				case EDigitFormatType.D8:
					return "8";
				case EDigitFormatType.D9:
					return "9";
				case EDigitFormatType.D10:
					return "10";
			}
			throw new NotSupportedException(string.Format("EDigitFormatType {0} not supported", type.ToString()));
		}

		/// <summary>
		/// When nothing matches, returns false and leaves type as Auto. For example, "currency"
		/// gives Currency and true.
		/// </summary>
		public static bool FromRegValue(string strType, out EDigitFormatType type)
		{
			bool isEnumType = false;
			type = EDigitFormatType.Auto;

			foreach(EDigitFormatType val in Enum.GetValues(typeof(EDigitFormatType)))
			{
				if(strType.Equals(ToRegValue(val),StringComparison.InvariantCultureIgnoreCase))
				{
					isEnumType = true;
					type = val;
						break;
				}
			}

			
			return isEnumType;
		}


		/// <summary>
		/// Currency, Auto and Percent show localized text; the digit values show the same strings
		/// that ToRegValue stores.
		/// </summary>
		public static string ToFormatViewValue(this EDigitFormatType type)
		{
			switch(type)
			{
				case EDigitFormatType.Currency:
					return Properties.Resources.DigitFormat_Curency;
				case EDigitFormatType.Auto:
					return Properties.Resources.DigitFormat_Auto;
				case EDigitFormatType.Percent:
					return Properties.Resources.DigitFormat_Percent;
				case EDigitFormatType.D0:
					return "0";
				case EDigitFormatType.D1:
					return "1";
				case EDigitFormatType.D2:
					return "2";
				case EDigitFormatType.D3:
					return "3";
				case EDigitFormatType.D4:
					return "4";
				case EDigitFormatType.D5:
					return "5";
				case EDigitFormatType.D6:
					return "6";
				case EDigitFormatType.D7:
					return "7";
				case EDigitFormatType.D8:
					return "8";
				case EDigitFormatType.D9:
					return "9";
				case EDigitFormatType.D10:
					return "10";
			}
			throw new NotSupportedException(string.Format("EDigitFormatType {0} not supported", type.ToString()));

		}
	}
}
