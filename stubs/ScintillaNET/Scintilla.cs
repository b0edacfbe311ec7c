// Stand-in for ScintillaNET (the Scintilla editor control, not served): Scintilla, a code editor.
// Here a multi-line text box in a fixed-width font that keeps the lexer and keyword lists it is given; it does no highlighting.
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : TextBox
    {
        private readonly string[] keywordSets = new string[9];

        public Scintilla()
        {
            Multiline = true;
            AcceptsTab = true;
            AcceptsReturn = true;
            WordWrap = false;
            ScrollBars = ScrollBars.Both;
            Font = new Font(FontFamily.GenericMonospace, 9F);
        }

        public Lexer Lexer { get; set; }

        public void SetKeywords(int set, string keywords)
        {
            keywordSets[set] = keywords;
        }
    }
}
