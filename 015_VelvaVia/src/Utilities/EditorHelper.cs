using System.Collections.Generic;

namespace VelvaVia.Utilities
{
    /// <summary>
    /// Sets up the script editor for the Python pipetting protocols.
    /// </summary>
    public static class EditorHelper
    {
        /// <summary>
        /// Python syntax with the language's keywords, plus the protocol keywords as a second set.
        /// </summary>
        public static void ConfigurePython(ScintillaNET.Scintilla editor, List<string> keywords)
        {
            editor.Lexer = ScintillaNET.Lexer.Python;
            editor.SetKeywords(0, "and as assert break class continue def del elif else except finally for from global if import in is lambda not or pass raise return try while with yield False None True");
            editor.SetKeywords(1, string.Join(" ", keywords ?? new List<string>()));
        }
    }
}
