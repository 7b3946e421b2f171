/*
 * Declares an empty class with only a no-argument constructor.
 */
namespace ConfigSetting
{
#pragma warning disable 1591
    public class PlaceholderStub
    {
        public PlaceholderStub()
        {
        }
    }
#pragma warning restore 1591
}
