// Stand-in for ScintillaNET (the Scintilla editor control, not served): Lexer, the language whose syntax the editor knows.
namespace ScintillaNET
{
    public enum Lexer
    {
        Null,
        Python
    }
}
