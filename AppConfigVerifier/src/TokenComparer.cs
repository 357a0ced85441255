/*
 * Treats tokens as equal when their locations match, ignoring type names; GlobalContext uses it to
 * drop repeated tokens.
 */
using System;
using System.Collections.Generic;

namespace AppConfigVerifier
{
    class TokenComparer : IEqualityComparer<TypeToken>
    {
        public bool Equals(TypeToken x, TypeToken y)
        {
            return x.Location.Equals(y.Location);
        }

        public int GetHashCode(TypeToken obj)
        {
            return obj.Location.GetHashCode();
        }
    }
}
