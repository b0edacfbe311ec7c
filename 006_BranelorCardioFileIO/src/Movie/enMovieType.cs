/*
 * Lists movie file formats; AVI, value 0, is the only one.
 */
namespace Branelor.CardioFileIO.Movie
{
	public enum enMovieType
	{
		AVI = 0
	}
}
