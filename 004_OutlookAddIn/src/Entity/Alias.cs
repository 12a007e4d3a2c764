/*
 * Hands out sequential eight-digit lowercase hex names: ToString gives the current one, and Next
 * advances it first.
 */
namespace OutlookAddIn.Entity
{
    public class Alias : IAlias
    {
        private int _aliasCounter;

        public string Next()
        {
            _aliasCounter++;
            return ToString();
        }

        public override string ToString()
        {
            return _aliasCounter.ToString("x8");
        }
    }
}
