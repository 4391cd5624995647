/*
 * Loads an optimization result set from a COM results object into the base-class arrays. The base
 * fields filled are function and input names, the input table, the function value table and a
 * completeness classification. The constructor first reads the optimization criterion, if the
 * object is also a report container. Next it collects every optimizable user input with its start,
 * stop and step into inputsInfo and a readable summary. Then it reads column counts, captions and
 * rows, in that order. Failures are reported through isError and error rather than thrown. Row
 * columns hold the function values first and the input values after them.
 */
using ORV.Helper;
using System;
using System.Collections.Generic;
using OptimizeManager.interop;
using System.Linq;
using System.Text;
using OptimizeManager;
using WPFControls;
using System.Globalization;
namespace ORV.OResultData
{
	class OResultDataSOR : OResultDataBase
	{
		private IOptimizationResultsHelper _strategy_results;
		private IReportContainer _report_Container;

		/// <summary>
		/// Obtained lazily by casting the same results object, and cached in _optContainer so
		/// Dispose can release it.
		/// </summary>
		public IOptimizableSignalContainer OptContainer { get { if (_optContainer == null) _optContainer = _strategy_results as IOptimizableSignalContainer ; return _optContainer; } }
		private IOptimizableSignalContainer _optContainer;
		private List<InputHelper> inputsInfo;

		private IReportContainer ReportContainer { get { if (_report_Container == null) _report_Container = _strategy_results as IReportContainer; return _report_Container; } }
		public override bool IsMCReport { get { return ReportContainer != null; } }


		/// <summary>
		/// Any exception during loading sets isError. Out-of-memory gets its own message;
		/// everything else reports a broken report.
		/// </summary>
		public OResultDataSOR(ref IOptimizationResultsHelper strategy_results, bool isFileMode, out bool isError, out string error)
		{
			inputsInfo = new List<InputHelper>();
			isError = false;
			error = ""; 
			_isFileMode = isFileMode;
			_strategy_results = strategy_results;

			try
			{
				if (IsMCReport)
				{
					ReportContainer.GetCurrentOptCriterion(out _funcOptimizeName, out _funcOptimizeType);
				}
				System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Init load");

				if (OptContainer != null)
				{
					System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Load Optimization User Info");
					StringBuilder strOptUserInfo = new StringBuilder();
					for (uint signId = 0; signId < OptContainer.SignalCount; signId++)
					{
						string signalName = OptContainer[signId];
						IOptimazableInputContainer inpContainer = OptContainer.get_SignalInputs(signId);
						// Signals without an input container are skipped.
						if (inpContainer == null)
							continue;
						if (inpContainer != null)
						{
							
							for (uint i = 0; i < inpContainer.InputCount; i++)
							{
								int state = inpContainer[i];
								// Only inputs in the eUserInullableNoNA state that are marked
								// Optimizable enter inputsInfo and the summary.
								if (state == (int)IEInputState.eUserInullableNoNA && inpContainer.get_IsInputOptimizable(i) == (int)InputsOptionalType.Optimizable)
								{
									
									int vtype = inpContainer.get_InputValueType(i);
									string inputName = inpContainer.get_InputName(i);
									Double start;
									Double end;
									Double step;

									string valStart;
									string valEnd;
									string valStep;
									inpContainer.GetInputValues(i, out valStart, out valEnd, out valStep);
									string currentValue = inpContainer.get_LocalCurrentValue(i); 

									// All four strings must parse with the invariant culture. The
									// current value's number is overwritten by the parse of
									// valEnd. Any parse failure releases the container and throws,
									// which the constructor reports as a broken report.
									if (	Double.TryParse(currentValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture,  out end) && 
											Double.TryParse(valStart, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out start) && 
											Double.TryParse(valEnd, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture,  out end) &&
										Double.TryParse(valStep, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out step))
									{
										inputsInfo.Add(new InputHelper() { Name = signalName, SubName = inputName, Start = start, Stop = end, Step = step });
										// Example summary lines: "Sig Len (5...20, 5)" for a
										// range, and "Sig Len (10)" when start equals end.
										if (start != end)
										{
											strOptUserInfo.AppendLine(string.Format("{0} {1} ({2}...{3}, {4})", signalName, inputName, start, end, step));
										}
										else
										{
											strOptUserInfo.AppendLine(string.Format("{0} {1} ({2})", signalName, inputName, start));
										}
									}
									else 
									{
										Utils.ReleaseComRef(inpContainer);
										throw new Exception("Not parse inputs");
									}
								}
							}
							
							Utils.ReleaseComRef(inpContainer);
						}
					}
					_strategyInfo = strOptUserInfo.ToString().Trim();
				}

				System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Get Column Count");
				uint count_col;
				_strategy_results.GetColumnCount(out count_col);
				System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Column Count got success");
				System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Get Inputs Column Count");
				uint inp_col;
				_strategy_results.GetInputsColumnCount(out inp_col);
				System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Inputs Column Count got success");

				// Example: 12 columns, 3 of which are inputs, leave 9 function columns.
				uint cnt_fn = count_col - inp_col;

				System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Load Captions");
				// Captions must come before the table, because fillInputs uses _funcNames.Length
				// as the column offset of the inputs.
				LoadCaptions(count_col, cnt_fn);
				System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Captions loaded");

				System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Load Table");
				LoadTable(count_col, cnt_fn, out _complete_type);
				System.Diagnostics.Trace.TraceInformation("OResultDataSOR: Table loaded");
			}
			catch(OutOfMemoryException ex)
			{
				isError = true;
				error = Properties.Resources.OutOfMemoty;
				System.Diagnostics.Trace.TraceError("OResultDataSOR: {0} \r\n{1}", ex.Message, ex.StackTrace);
			}
			catch (Exception ex)
			{
				isError = true;
				error = Properties.Resources.BrokenReport;
				System.Diagnostics.Trace.TraceError("OResultDataSOR: {0} \r\n{1}", ex.Message, ex.StackTrace);
			}
		}

		


		private void LoadTable(uint cols, uint funcCount, out ResultCompleteType resultCompleteType)
		{
			uint rowCnt;
			_strategy_results.GetRowCount(out rowCnt);
			fillInputs(rowCnt, cols - funcCount, out resultCompleteType);
			fillValues(rowCnt, funcCount);
		}

		/// <summary>
		/// Loads the input columns, which follow the function columns, and tells how the runs cover the grid that
		/// the optimised inputs' start, stop and step span: all of it (Full), a part (Partial), off it or no grid (GA).
		/// </summary>
		private void fillInputs(uint rowCnt, uint inputCount, out ResultCompleteType resultCompleteType)
		{
			// Input column i of a row is read from results column funcCount + i.
			uint funcCount = (uint)_funcNames.Length;
			_inputs = new double[rowCnt, inputCount];
			for (uint row = 0; row < rowCnt; row++)
				for (uint i = 0; i < inputCount; i++)
					_strategy_results.GetValue(row, funcCount + i, out _inputs[row, i]);

			resultCompleteType = ResultCompleteType.GA;
			// inputsInfo entries are paired with input columns by position, so a count mismatch or
			// no inputs leaves the result as GA.
			if (inputCount == 0 || inputsInfo.Count != inputCount)
				return;
			long count;
			// Example: inputs 1..5 step 1 (5 points) and 0..1 step 0.5 (3 points) give a grid of
			// 15 runs.
			double gridSize = 1;
			foreach (var input in inputsInfo)
			{
				gridIndex(input, input.Start, out count);
				gridSize *= count;
			}
			// Each row becomes a key of comma-joined grid indices, so repeated runs count once.
			var runs = new HashSet<string>();
			for (uint row = 0; row < rowCnt; row++)
			{
				var key = new StringBuilder();
				for (int i = 0; i < inputsInfo.Count; i++)
				{
					long index = gridIndex(inputsInfo[i], _inputs[row, i], out count);
					// A single off-grid value in any row makes the whole result GA.
					if (index < 0)
						return;
					key.Append(index).Append(',');
				}
				runs.Add(key.ToString());
			}
			resultCompleteType = runs.Count == gridSize ? ResultCompleteType.Full : ResultCompleteType.Partial;
		}

		/// <summary>
		/// The index of value among Start, Start + Step, ... up to Stop, Stop itself being the last point; -1 when it is off them.
		/// </summary>
		private static long gridIndex(InputHelper input, double value, out long count)
		{
			// The step is signed toward Stop, so Start 10, Stop 0, Step 2 walks with -2. The
			// tolerance is relative to the step, plus a tiny absolute floor.
			double step = Math.Abs(input.Step) * Math.Sign(input.Stop - input.Start), tolerance = Math.Abs(step) * 1e-6 + 1e-12;
			// n is the number of whole steps that fit; the 1e-9 keeps Floor from dropping a step
			// that only rounding error shortened. Start 0, Stop 10, Step 3 gives n = 3.
			long n = step == 0 ? 0 : (long)Math.Floor((input.Stop - input.Start) / step + 1e-9);
			bool isStopOff = Math.Abs(input.Start + n * step - input.Stop) > tolerance;
			// In that example 0 + 3 * 3 = 9 is not 10, so Stop becomes an extra point: the grid is
			// 0, 3, 6, 9, 10, which gives count 5, and value 10 returns index 4.
			count = n + (isStopOff ? 2 : 1);
			if (isStopOff && Math.Abs(value - input.Stop) <= tolerance)
				return n + 1;
			// Value 6 rounds to index 2 and matches 0 + 2 * 3. Value 7 also rounds to 2, but 6
			// differs from 7, so it returns -1.
			long index = step == 0 ? 0 : (long)Math.Round((value - input.Start) / step);
			return index >= 0 && index <= n && Math.Abs(input.Start + index * step - value) <= tolerance ? index : -1;
		}

		private void fillValues(uint rowCnt, uint funcCount)
		{
			// Function columns are the first funcCount columns of each row.
			_values = new double[rowCnt, funcCount];
			for (uint row = 0; row < rowCnt; row++)
				for (uint f = 0; f < funcCount; f++)
					_strategy_results.GetValue(row, f, out _values[row, f]);
		}


		
		/// <summary>
		/// Загрузка заголовков колонок
		/// </summary>
		/// <param name="cols">Колличество колонок</param>
		/// <param name="fcnt">Колличество функций</param>
		private void LoadCaptions(uint cols, uint fcnt)
		{
			_funcNames = new string[fcnt];
			_inputNames = new string[cols - fcnt];
			// Signal names are not loaded here, and the combined signal/input names equal the
			// input names.
			_signalNames = null;
			_sigInpNames = new string[cols - fcnt];
			for (uint i = 0; i < cols; i++)
			{
				string caption;
				_strategy_results.GetColumnCaption(i, out caption);

				// An empty caption is replaced by the current tick count so that every column has
				// a non-empty name.
				if (string.IsNullOrWhiteSpace(caption)) caption = DateTime.Now.Ticks.ToString();
				

				if(i < fcnt)
					_funcNames[i] = caption;
				else
				{
					int count = 0;
					string ns = caption;
					// Duplicate input captions get numbered suffixes: two "Len" columns become
					// "Len" and "Len#1".
					while (_inputNames.FirstOrDefault(s => s == ns) != null)
						ns = caption + "#" + (++count).ToString(CultureInfo.InvariantCulture);

					_inputNames[i - fcnt] = ns;
					_sigInpNames[i - fcnt] = ns;
				}
			}
		}

		public override sealed void SaveAsORS(string file_name)
		{
			_strategy_results.SaveResults(file_name);
		}

		public override sealed void SaveAsMCReport(string filename)
		{
			if(ReportContainer != null)
				ReportContainer.SaveMCReport(filename);
		}

		public override sealed void ApplyRow(int row_index, System.Windows.Window owner)
		{
			// Rows cannot be applied in file mode.
			if (IsFileMode)
				return;

			// The confirmation lists each input name with its value in that row, one per line; the
			// inputs are applied only when the user answers Yes.
			string question = Properties.Resources.ApplyRowMsg + Environment.NewLine;
			for (int column = 0, count = _inputNames.Length; column < count; column++)
			{
				question += _inputNames[column]+": " + _inputs[row_index, column].ToString();
				if (column != count - 1) question += Environment.NewLine;
			}

			if (CustomMessageBoxResult.Yes == CustomMessageBox.Show(question,ProductPathInfo.ProductPathInfo.ProductName, CustomMessageBoxButtons.YesNo, CustomMessageBoxImage.Question, CustomMessageBoxResult.Yes, owner,500,400,false))
			{
				_strategy_results.ApplyRowInputs((uint)row_index);
			}

		}

		/// <summary>
		/// Fields are set to null after release, and ReleaseComRef ignores null, so a repeated
		/// Dispose does nothing.
		/// </summary>
		public override void Dispose()
		{
			Utils.ReleaseComRef(_strategy_results);
			_strategy_results = null;
			Utils.ReleaseComRef(_report_Container );
			_report_Container = null;
			Utils.ReleaseComRef(_optContainer);
			_optContainer = null;
		}
	}
}
