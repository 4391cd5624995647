/*
 * Builds an IORData from a results file chosen by its extension, or from an already loaded results
 * helper, and reports failure through isError and error.
 */
using System;
using System.IO;
using OptimizeManager.interop;

namespace ORV.OResultData
{
	internal static class Factory
	{
		/// <summary>
		/// Files ending in .ors or .tmp are both read by OResultDataFileORS. A .mcreport file is
		/// loaded into a CClassicReportContainer and wrapped by the other overload in file mode.
		/// Any other extension returns null with isError left false, and an exception sets isError
		/// and the message.
		/// </summary>
		public static IORData createORData(string file_name, out bool isError, out string error)
		{
			isError = false;
			error = "";
			try
			{
				string text = Path.GetExtension(file_name).ToLowerInvariant().Trim();
				if (text != null)
				{
					if (!(text == ".ors"))
					{
						if (text == ".tmp")
						{
							return new OResultDataFileORS(file_name, out isError, out error);
						}
						if (text == ".mcreport")
						{
							IOptimizationResultsHelper optimizationResultsHelper = new CClassicReportContainer();
							(optimizationResultsHelper as IReportContainer).LoadMCReport(file_name);
							return Factory.createORData(ref optimizationResultsHelper, true, out isError, out error);
						}
					}
					else
					{
						return new OResultDataFileORS(file_name, out isError, out error);
					}
				}
			}
			catch (Exception e)
			{
				isError = true;
				error = e.Message;
			}
			return null;
		}

		/// <summary>
		/// If construction reports an error, the object is disposed and null is returned.
		/// </summary>
		public static IORData createORData(ref IOptimizationResultsHelper strategy_results, bool isFileMode, out bool isError, out string error)
		{
			OResultDataSOR oresultDataSOR = new OResultDataSOR(ref strategy_results, isFileMode, out isError, out error);
			if (isError)
			{
				oresultDataSOR.Dispose();
				return null;
			}
			return oresultDataSOR;
		}
	}
}
