/*
 * Contract for a clickable panel item. A host lays it out through Size, Location, Margin and
 * SetLayout, sets its image, text and tooltip for each GUI item state, and switches state with
 * SetState. Height and Width are read-only, so resizing goes through Size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI
{
  #region interface IPanelControlItem

  public interface IPanelControlItem
  {
    Size Size { get; set; }

    int Height { get; }

    int Width { get; }

    Point Location { get; set; }

    Padding Margin { get; set; }

    Control Control { get; }

    event EventHandler<PanelControlItem.MouseClickEventArgs> EvtMouseClick;

    void SetLayout(int imageOffset, Size imageSize, int textOffset);

    void CustomizeItemStateImage(PanelControlItem.enGUIItemState itemState, Bitmap image);

    void CustomizeItemStateText(PanelControlItem.enGUIItemState itemState, string itemText, Color textColor);

    void EnableToolTip(bool enableToolTip);

    void CustomizeToolTipText(string text);

    /// <summary>
    /// digitalin is optional and false when it is omitted.
    /// </summary>
    void SetState(bool enabled, bool running, bool digitalin = false);

    PanelControlItem.enGUIItemState GetState();

    void SetVisible(bool visible);

    bool GetVisible();
  }

  #endregion
}
