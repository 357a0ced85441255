/*
 * A step applied to one token's LocalContext; rules share state through its extensions.
 */
namespace AppConfigVerifier
{
    public abstract class Rule
    {
        public abstract void Apply(LocalContext context);
    }
}
