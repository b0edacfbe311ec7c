// Stand-in for Branelor.Mapping (the maker's library, not served): MapParameter, the quantity a map shows.
namespace Branelor.Mapping
{
    public class MapParameter
    {
        public enMapParameter Parameter { get; }

        private MapParameter(enMapParameter parameter)
        {
            Parameter = parameter;
        }

        public static MapParameter Create(enMapParameter parameter)
        {
            return new MapParameter(parameter);
        }
    }
}
