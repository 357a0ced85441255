/*
 * A type name found in the content, with the location where it was found. Two tokens at one
 * location count as duplicates in GlobalContext.
 */
namespace AppConfigVerifier
{
    public class TypeToken
    {
        private readonly Location _Begin;
        private readonly string _TypeName;

        public TypeToken(Location begin, string typeName)
        {
            _Begin = begin;
            _TypeName = typeName;
        }

        public Location Location
        {
            get
            {
                return _Begin;
            }
        }

        public string TypeName
        {
            get
            {
                return _TypeName;
            }
        }
    }
}
