/*
 * Clones an object by serializing it with DataContractSerializer into memory and reading it back;
 * null is returned unchanged.
 */
using System.Runtime.Serialization;
using System.IO;

namespace Solriro.Utility
{
    public class DeepCopyHelper
    {
        public static T DeepCopy<T>(T target)
        {
            if (target == null)
            {
                return target;
            }

            T result;
            // Uses the runtime type and preserves object references, so shared and cyclic
            // references survive the copy.
            DataContractSerializer serializer = new DataContractSerializer(target.GetType(), null, int.MaxValue, false, true, null);

            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, target);
                stream.Position = 0;
                result = (T)serializer.ReadObject(stream);
            }
            return result;
        }
    }
}
