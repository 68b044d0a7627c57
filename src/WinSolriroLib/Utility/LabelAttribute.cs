/*
 * Lets an enum member carry one string label, and maps between labels and values by reflection.
 * GetLabel goes from a value to its member's label; GetEnum scans a type's fields for a label and
 * returns the matching member.
 */
using System;
using System.Reflection;

namespace Solriro.Utility
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class LabelAttribute : Attribute
    {

        private string label;

        /// <summary>
        /// コンストラクタ
        /// 
        /// sample
        /// enum Fruit {
        ///     [Label("りんご")]Apple,
        ///     [Label("パイン")]Pine
        /// }
        /// </summary>
        public LabelAttribute(string label)
        {
            this.label = label;
        }

        /// <summary>
        /// 列挙体型の値から付加した値を引き出します。
        /// </summary>
        public static string GetLabel(Enum value)
        {
            // A value with no named member makes GetName return null and GetField throw; a member
            // without the attribute gives an empty array, so labels[0] throws
            // IndexOutOfRangeException.
            Type myEnum = value.GetType();
            string strValue = Enum.GetName(myEnum, value);
            LabelAttribute[] labels = 
                (LabelAttribute[])
                    myEnum.GetField(strValue)
                          .GetCustomAttributes(typeof(LabelAttribute), false);
            return labels[0].label;
        }

        /// <summary>
        /// 付加した値から列挙体型を検索し返します。
        /// </summary>
        /// <typeparam name="T">列挙体型</typeparam>
        public static T GetEnum<T>(string label)
            where T : struct, IComparable, IConvertible, IFormattable
        {
            // The first field whose label matches exactly is returned; if none matches, default(T)
            // comes back, which cannot be told apart from a real zero member.
            foreach(var fieldInfo in typeof(T).GetFields())
            {
                var attr = Attribute.GetCustomAttribute(fieldInfo, typeof(LabelAttribute)) as LabelAttribute;
                if(attr != null && attr.label == label)
                {
                    // Enum members are static fields, so GetValue takes null as its target.
                    return (T)fieldInfo.GetValue(null);
                }
            }
            return default(T);
        }
    }
}
