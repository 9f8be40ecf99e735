// Stand-in for Entity of the SGML reader library (namespace Sgml), of which src/Sgml holds a part.
// Only what src/Sgml/SgmlParseException.cs calls: Context(), the text telling where the entity is.
namespace Sgml
{
    public class Entity
    {
        private readonly string name;
        private readonly string uri;
        private readonly int line;
        private readonly int linePosition;

        public string Context()
        {
            return "Entity '" + name + "' in " + uri + ", line " + line + ", position " + linePosition;
        }
    }
}
