/*
 * Attribute that resolves its key through ResManager.GetString when an instance is created, so a
 * missing key throws InvalidResourceException at that point.
 */
namespace DraneZa
{
    public class ResourceStringKeyAttribute : System.Attribute
    {
        public string ResourceValue { get; }

        public ResourceStringKeyAttribute(string key)
        {
            ResourceValue = ResManager.GetString(key);
        }
    }
}
