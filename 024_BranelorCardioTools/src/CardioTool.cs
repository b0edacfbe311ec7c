/*
 * Abstract base for per-channel tools: ChID starts at -1 until assigned, and subclasses implement
 * Reset.
 */
namespace Branelor.CardioTools {
  public abstract class CardioTool {
    public abstract void Reset();

    public int ChID { get; set; }

    public long Tick { get; set; }

    public long ConversionFactor { get; set; }

    public CardioTool() {
      this.ChID = -1;
    }
  }
}
