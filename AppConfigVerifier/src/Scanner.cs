/*
 * Extracts type tokens, with their locations, from the whole content.
 */
using System.Collections.Generic;

namespace AppConfigVerifier
{
    public abstract class Scanner
    {
        public abstract IEnumerable<TypeToken> Scan(string content);
    }
}
