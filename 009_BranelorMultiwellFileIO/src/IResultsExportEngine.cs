/*
 * Declares a disposable tabular export that writes to a Stream. Header cells and typed content
 * cells go into result rows, and paired Start and Finish members bracket the header, each row and
 * the whole export.
 */
using System;
using Branelor.Multiwell.Results;
using Branelor.Tools;
namespace Branelor.Multiwell.FileIO
{
	public interface IResultsExportEngine : IDisposable
	{
		System.IO.Stream Stream { get; }
		void AddHeaderCell(string entry);
		void AddContentCell(string entry);
		void AddContentCell(bool entry);
		void AddContentCell(int entry);
		void AddContentCell(long entry);
		void AddContentCell(double entry);
		void StartHeader();
		void FinishHeader();
		void StartResults();
		ResultTuple StartNewResultRow();
		void FinishResultRow();
		void PrepareStart();
		void Finish();
	}
}
