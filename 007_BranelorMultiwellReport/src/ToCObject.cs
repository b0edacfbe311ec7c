/*
 * Pairs the text of a contents entry with the anchor that its link jumps to.
 */
using iTextSharp.text;

namespace Branelor.Multiwell.Report
{
	internal class ToCObject
	{
		internal ToCObject(Anchor anchor, string text)
		{
			Anchor = anchor;
			Text = text;
		}

		internal Anchor Anchor { get; set; }
		internal string Text { get; set; }
	}
}
