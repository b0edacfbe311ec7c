/*
 * Extensions and magic strings for each file kind. The fields are static and assignable rather
 * than constants. AverageWriter passes AverageFile.Magic to its writer.
 */
namespace Branelor.CardioFileIO
{
    public static class RawDataFile
    {
        public static string Extension = "c2d";
        public static string Magic = "Cardio2D";
    }

    public static class SettingsFile
    {
        public static string Extension = "c2s";
    }

    public static class ResultsFile
    {
        public static string Extension = "c2r";
    }

    public static class AverageFile
    {
        public static string Extension = "c2a";
        public static string Magic = "Cardio2DAve";
    }
}
