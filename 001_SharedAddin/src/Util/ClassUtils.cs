using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SharedAddin.Util
{
    internal static class ClassUtils
    {
        /// <summary>
        /// Copies pSource and everything it refers to through binary serialization, so the copy
        /// shares no object with the original. The type must be [Serializable]; its [NonSerialized]
        /// fields are left empty in the copy.
        /// </summary>
        public static T DeepCopy<T>(this T pSource)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, pSource);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
