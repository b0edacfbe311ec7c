/*
 * Contract for a disposable dilution-series input: callers host Control, push a series with
 * SetDilutionSeries, and listen on EvtDilutionSeries.
 */
using System;
using Branelor.Multiwell.Utilities;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI
{
  #region interface IDilutionSeriesTextBox

  public interface IDilutionSeriesTextBox : IDisposable
  {
    Control Control { get; }

    event EventHandler<DilutionSeriesTextBox.DilutionSeriesEventArgs> EvtDilutionSeries;

    void SetDilutionSeries(DilutionSeries series, bool cumulative);

    void EnableControls(bool enable);

    void SetFocusToTextBox();
  }

  #endregion
}
