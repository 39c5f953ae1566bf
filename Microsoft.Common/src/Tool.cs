/*
 * Small static helpers: an ordinal membership test over string arrays, reflection-based instance
 * creation and invocation of public instance methods by name, and a deep copy made by serializing
 * an object to memory and reading it back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.Common
{
    /// <summary>
    /// 通用工具方法
    /// </summary>
    public class Tool
    {
        /// <summary>
        /// 判断数组中是否存在指定值
        /// </summary>
        /// <param name="_array">数组</param>
        /// <param name="_value">值</param>
        /// <param name="_isIgnoreCase">是否忽略大小写</param>
        public static bool ArrayExistValue(string[] _array, string _value, bool _isIgnoreCase)
        {
            // A null array contains nothing; a null value matches a null element because
            // string.Equals treats two nulls as equal.
            if (_array == null) return false;
            StringComparison _comparison = _isIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (string _s in _array)
            {
                if (string.Equals(_s, _value, _comparison)) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// 反射创建实例与调用方法
    /// </summary>
    public class Assemble
    {
        /// <summary>
        /// 创建指定类型的实例
        /// </summary>
        public static object CreateInstance(Type _type)
        {
            // The type needs a parameterless constructor; otherwise Activator throws.
            return Activator.CreateInstance(_type);
        }

        /// <summary>
        /// 调用对象的公共实例方法，返回方法结果
        /// </summary>
        /// <param name="_obj">对象</param>
        /// <param name="_methodName">方法名称</param>
        /// <param name="_args">参数</param>
        public static object Call(object _obj, string _methodName, params object[] _args)
        {
            // Binding is limited to public instance methods matched by name and argument types. An
            // exception thrown inside the method arrives wrapped in TargetInvocationException.
            return _obj.GetType().InvokeMember(_methodName,
                BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, _obj, _args);
        }
    }

    /// <summary>
    /// 序列化支持
    /// </summary>
    public class Serial
    {
        /// <summary>
        /// 通过序列化深度复制对象，对象为 null 时返回 null
        /// </summary>
        public static object Copy(object _obj)
        {
            if (_obj == null) return null;
            BinaryFormatter _formatter = new BinaryFormatter();
            using (MemoryStream _ms = new MemoryStream())
            {
                _formatter.Serialize(_ms, _obj);
                // The stream is rewound so deserialization reads from the start; every object in
                // the graph must be serializable by BinaryFormatter.
                _ms.Position = 0;
                return _formatter.Deserialize(_ms);
            }
        }
    }
}
