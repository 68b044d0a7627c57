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
            DataContractSerializer b = new DataContractSerializer(target.GetType(), null, int.MaxValue, false, true, null);

            using (MemoryStream m = new MemoryStream())
            {
                b.WriteObject(m, target);
                m.Position = 0;
                result = (T)b.ReadObject(m);
            }
            return result;
        }
    }
}
