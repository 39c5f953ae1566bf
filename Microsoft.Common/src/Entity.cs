/*
 * Reads and writes members of arbitrary objects by name through reflection, treating a DataRow's
 * columns as members, and builds list helpers on top: sorting by member values, attaching children
 * to parents, filtering and flattening nested lists, keying lists into dictionaries, marking
 * changes against a snapshot, comparing objects, and joining values into delimited text.
 * GetProperty and SetProperty are the core that most other methods go through. GetComplexProperty
 * and SetComplexProperty add a bracket filter form such as Items[Code=A].Price, which
 * GetSummaryExpressionInfo parses. Reads turn missing members and reflection errors into null, and
 * typed reads through ConvertValue turn null or empty text into zero or "", so callers often
 * cannot tell a missing member from an empty one. Writes convert the value by the target member's
 * type name before assigning it. Several helpers change the lists and objects they are given
 * rather than copies, so every holder of those references sees the result.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Reflection;

namespace Microsoft.Common
{
    /// <summary>
    /// 该类提供针对数据对象的相关操作支持，包括属性读取、设置、赋值等
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// Shared separator arrays: m_sp1 splits dotted member paths in GetProperty, and m_sp2
        /// splits comma-joined key names in ConvertListToDictionary.
        /// </summary>
        static char[] m_sp1 = { '.' };
        static char[] m_sp2 = { ',' };

        #region 属性取值
        /// <summary>
        /// 根据属性名称获取实体对象指定属性的值，返回一个 Object 对象的值。
        /// </summary>
        /// <param name="_object">要从中获取属性的实体对象</param>
        /// <param name="_propertyName">实体对象属性的名称，支持取子属性的值，用下圆点‘.’做分隔多级属性（Property）</param>
        /// <returns></returns>
        public static object GetProperty(object _object, string _propertyName)
        {
            if (_object == null || string.IsNullOrEmpty(_propertyName)) return null;

            Type type = _object.GetType();
            // The test is on the exact runtime type name, so only plain DataRow instances take
            // this path, and typed rows derived from DataRow use reflection instead. When the
            // column is absent, the row falls through to ordinary reflection, so a DataRow
            // property such as RowState can still be read.
            if (type.Name == "DataRow")
            {
                DataRow _row = _object as DataRow;
                if (_row.Table.Columns.Contains(_propertyName)) return _row[_propertyName];
            }

            try
            {
                // GetField and GetProperty together let the same InvokeMember call read either
                // kind of member, and NonPublic lets private members be reached as well.
                BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.GetField |
                    BindingFlags.GetProperty;

                // IndexOf must be above zero, so a name that begins with a dot is not treated as a
                // path and simply fails the single-member lookup.
                if (_propertyName.IndexOf(".") > 0)
                {
                    string[] asProperty = _propertyName.Split(m_sp1);
                    // Example: "Order.Customer.Name" reads Order from the input, Customer from
                    // that order and Name from that customer, and a null Customer stops the walk
                    // with null. The DataRow column lookup applies only to the starting object,
                    // never to the values met along the chain.
                    for (int n = 0; n < asProperty.Length; n++)
                    {
                        PropertyInfo pi = type.GetProperty(asProperty[n], bindingAttr);
                        // An unknown name returns null here. Without this check, InvokeMember
                        // would throw and the catch below would also give null.
                        if (pi == null)
                        {
                            FieldInfo fi = type.GetField(asProperty[n], bindingAttr);
                            if (fi == null) return null;
                        }

                        _object = type.InvokeMember(asProperty[n], bindingAttr, null, _object, null);
                        if (_object == null) { return null; }

                        // The next segment is looked up on the runtime type of the value just
                        // read, so members declared only on a derived type are reachable.
                        type = _object.GetType();
                    }
                }
                else
                {
                    PropertyInfo pi = type.GetProperty(_propertyName, bindingAttr);
                    if (pi == null)
                    {
                        FieldInfo fi = type.GetField(_propertyName, bindingAttr);
                        if (fi == null) return null;
                    }

                    _object = type.InvokeMember(_propertyName, bindingAttr, null, _object, null);
                    if (_object == null) return null;
                }

            }
            catch (System.Exception)
            {
                // Exceptions such as an ambiguous member name or a getter that throws are turned
                // into null instead of being passed to the caller.
                _object = null;
            }
            return _object;
        }

        /// <summary>
        /// 获取复杂属性值，如：UserProfile.SourceData[optionName=E]
        /// </summary>
        /// <param name="_object"></param>
        /// <param name="_propertyName"></param>
        /// <returns></returns>
        public static object GetComplexProperty(object _object, string _propertyName)
        {
            object _o = null;
            if (IsIncludeListChildItemFilter(_propertyName))
            {
                string _childName = _propertyName.Substring(0, _propertyName.IndexOf("["));
                object _child = GetProperty(_object, _childName);

                string _childItemFilter = _propertyName.Substring(_propertyName.IndexOf("["));
                _o = GetChildListItemPropertyValue(_child, _childItemFilter);
            }
            else
            {
                _o = GetProperty(_object, _propertyName);
            }

            return _o;
        }

        /// <summary>
        /// 根据属性名称获取实体对象指定属性的值，返回一个泛型类的值，该泛型类必须为 Class 类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_object">要从中获取属性的实体对象</param>
        /// <param name="_propertyName">实体对象属性的名称</param>
        /// <returns></returns>
        public static T GetProperty<T>(object _object, string _propertyName) where T : class
        {
            object val = GetProperty(_object, _propertyName);
            return ConvertValue<T>(val) as T;
        }

        /// <summary>
        /// 根据属性名称获取实体对象指定属性的值，返回一个泛型类的值，该泛型类不能为 Class 类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_object">要从中获取属性的实体对象</param>
        /// <param name="_propertyName">实体对象属性的名称</param>
        /// <returns></returns>
        public static T GetValue<T>(object _object, string _propertyName)
        {
            object val = GetProperty(_object, _propertyName);
            return (T)ConvertValue<T>(val);
        }

        /// <summary>
        /// Same as GetProperty&lt;T&gt;, but the name is resolved through GetComplexProperty, so
        /// bracket filter names work.
        /// </summary>
        public static T GetComplexProperty<T>(object _object, string _propertyName) where T : class
        {
            object val = GetComplexProperty(_object, _propertyName);
            return ConvertValue<T>(val) as T;
        }

        /// <summary>
        /// Same conversion as GetValue&lt;T&gt;, applied to a name resolved through
        /// GetComplexProperty.
        /// </summary>
        public static T GetComplexValue<T>(object _object, string _propertyName)
        {
            object val = GetComplexProperty(_object, _propertyName);
            return (T)ConvertValue<T>(val);
        }

        /// <summary>
        /// 转译为泛型指定类型的值
        /// </summary>
        private static object ConvertValue<T>(object _o)
        {
            Type type = typeof(T);
            object obj = null;
            switch (type.Name)
            {
                case "Int32":
                    // Example: a stored long 42 read as Int32 becomes the text "42" and then 42. A
                    // DBNull from a DataRow has empty ToString text, so it also becomes 0.
                    obj = _o != null && _o.ToString() != "" ? int.Parse(_o.ToString()) : 0;
                    break;
                case "Int64":
                    obj = _o != null && _o.ToString() != "" ? long.Parse(_o.ToString()) : 0L;
                    break;
                case "Decimal":
                    obj = _o != null && _o.ToString() != "" ? decimal.Parse(_o.ToString()) : 0M;
                    break;
                case "Double":
                    obj = _o != null && _o.ToString() != "" ? double.Parse(_o.ToString()) : 0D;
                    break;
                case "Char":
                    // For Char the result is the first character, or '\0' when null or empty.
                    obj = _o != null && _o.ToString() != "" ? _o.ToString()[0] : '\0';
                    break;
                case "String":
                    // Null and empty both come back as "", so string reads through this path never
                    // return null.
                    obj = _o != null && _o.ToString() != "" ? _o.ToString() : "";
                    break;
                default:
                    // Every other type, such as bool, DateTime or a class, passes through
                    // unchanged and is cast by the caller.
                    obj = _o;
                    break;
            }

            return obj;
        }
        #endregion

        #region 属性赋值
        /// <summary>
        /// 根据指定的属性名称与属性值，设置对象的相应属性值，如果为空值则会过滤，不对该属性赋值
        /// </summary>
        /// <param name="_object"></param>
        /// <param name="_propertyName"></param>
        /// <param name="_value"></param>
        public static void SetProperty(object _object, string _propertyName, object _value)
        {
            SetProperty(_object, _propertyName, _value, true);
        }

        /// <summary>
        /// 根据指定的属性名称与属性值，设置对象的相应属性值，如果为空值则会过滤，不对该属性赋值
        /// </summary>
        /// <param name="_object"></param>
        /// <param name="_propertyName"></param>
        /// <param name="_value"></param>
        /// <param name="_numericEmptyAsZero">数值型时，空串是否为0</param>
        public static void SetProperty(object _object, string _propertyName, object _value, bool _numericEmptyAsZero)
        {
            if (_object == null) return;

            Type type = _object.GetType();
            // Unlike GetProperty, a DataRow whose table lacks the column is left untouched, with
            // no reflection fallback afterwards. The value is stored exactly as given, without the
            // type conversions below.
            if (type.Name == "DataRow")
            {
                DataRow _row = _object as DataRow;
                if (_row.Table.Columns.Contains(_propertyName))
                {
                    _row[_propertyName] = _value;
                }
                return;
            }

            // Every segment except the last is read with InvokeMember and becomes the new target,
            // so "Address.City" sets City on the current Address object. Each intermediate value
            // must already exist, because a null one makes the following GetType call throw.
            // GetPropertyParent and GetPropertyObject create missing links before writing.
            string[] s = _propertyName.Split('.');
            BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.GetField |
                    BindingFlags.GetProperty;

            for (var n = 0; n < s.Length - 1; n++)
            {
                _object = type.InvokeMember(s[n], bindingAttr, null, _object, new object[] { });
                _propertyName = s[n + 1];
                type = _object.GetType();
            }

            // A field is looked up first, and a property only when no field of that name exists.
            // This is the reverse of the order GetProperty uses.
            if (type.GetField(_propertyName, bindingAttr) != null)
            {
                FieldInfo fi = _object.GetType().GetField(_propertyName, bindingAttr);
                string dataType = fi.FieldType.Name;

                // A string field receives "" for null input, whereas the property branch below
                // stores null.
                if (dataType.ToLower() == "string")
                    fi.SetValue(_object, _value == null ? "" : _value.ToString());
                else if (dataType.ToLower() == "int32")
                {
                    if (_value != null && _value.ToString() != "")
                    {
                        // The integer cases keep only the text before the first '.', which
                        // truncates instead of rounding: "12.9" becomes 12 and "-3.7" becomes -3.
                        // Text that is still not an integer, such as "abc", makes Convert.ToInt32
                        // throw, and nothing here catches that exception.
                        string _iv = _value.ToString().Split('.')[0];
                        fi.SetValue(_object, Convert.ToInt32(_iv));
                    }
                    else if (_numericEmptyAsZero)
                    {
                        fi.SetValue(_object, 0);
                    }
                }
                else if (dataType.ToLower() == "int64")
                {
                    if (_value != null && _value.ToString() != "")
                    {
                        string _iv = _value.ToString().Split('.')[0];
                        fi.SetValue(_object, Convert.ToInt64(_iv));
                    }
                    else if (_numericEmptyAsZero)
                    {
                        fi.SetValue(_object, 0);
                    }
                }
                else if (dataType.ToLower() == "decimal")
                {
                    if (_value != null && _value.ToString() != "")
                    {
                        // Convert.ToDecimal parses the text using the current culture, so the
                        // decimal separator in _value must match that culture.
                        fi.SetValue(_object, Convert.ToDecimal(_value.ToString()));
                    }
                    else if (_numericEmptyAsZero)
                    {
                        fi.SetValue(_object, 0M);
                    }
                }
                else if (dataType.ToLower() == "double")
                {
                    if (_value != null && _value.ToString() != "")
                    {
                        fi.SetValue(_object, Convert.ToDouble(_value.ToString()));
                    }
                    else if (_numericEmptyAsZero)
                    {
                        fi.SetValue(_object, 0);
                    }
                }
                else if (dataType.ToLower() == "boolean")
                    fi.SetValue(_object, _value != null && _value.ToString() != "" && Convert.ToBoolean(_value));
                else
                {
                    // Types without a case of their own, such as DateTime or class types, get the
                    // value as given. If SetValue rejects it, the exception is swallowed and the
                    // field keeps its old value. Boolean members, handled just above, always
                    // receive a value: false for null or empty input, and otherwise the result of
                    // Convert.ToBoolean.
                    try
                    {
                        fi.SetValue(_object, _value);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // The property lookup includes non-public properties too. An unknown name returns
                // silently, so a misspelled final segment is ignored rather than reported.
                PropertyInfo pi = _object.GetType().GetProperty(_propertyName, bindingAttr);
                if (pi == null) return;

                // A string property receives null for null input and the value's ToString
                // otherwise, so a number 5 is stored as "5".
                if (pi.PropertyType.Name.ToLower() == "string")
                    pi.SetValue(_object, _value == null ? null : _value.ToString(), null);
                else if (pi.PropertyType.Name.ToLower() == "int32")
                {
                    if (_value != null && _value.ToString() != "")
                    {
                        string _iv = _value.ToString().Split('.')[0];
                        pi.SetValue(_object, Convert.ToInt32(_iv), null);
                    }
                    else if (_numericEmptyAsZero)
                    {
                        pi.SetValue(_object, 0, null);
                    }
                }
                else if (pi.PropertyType.Name.ToLower() == "int64")
                {
                    if (_value != null && _value.ToString() != "")
                    {
                        string _iv = _value.ToString().Split('.')[0];
                        pi.SetValue(_object, Convert.ToInt64(_iv), null);
                    }
                    else if (_numericEmptyAsZero)
                    {
                        pi.SetValue(_object, 0, null);
                    }
                }
                else if (pi.PropertyType.Name.ToLower() == "decimal")
                {
                    if (_value != null && _value.ToString() != "")
                    {
                        pi.SetValue(_object, Convert.ToDecimal(_value.ToString()), null);
                    }
                    else if (_numericEmptyAsZero)
                    {
                        pi.SetValue(_object, decimal.Parse("0"), null);
                    }
                }
                else if (pi.PropertyType.Name.ToLower() == "double")
                {
                    if (_value != null && _value.ToString() != "")
                    {
                        pi.SetValue(_object, Convert.ToDouble(_value.ToString()), null);
                    }
                    else if (_numericEmptyAsZero)
                    {
                        pi.SetValue(_object, 0, null);
                    }
                }
                else if (pi.PropertyType.Name.ToLower() == "boolean")
                    pi.SetValue(_object, _value != null && _value.ToString() != "" && Convert.ToBoolean(_value), null);
                else
                {
                    try
                    {
                        // As in the field branch, an assignment that reflection rejects is ignored
                        // and the property keeps its current value.
                        pi.SetValue(_object, _value, null);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 设置复杂属性值，如：UserProfile.SourceData[optionName=E]
        /// </summary>
        /// <param name="_object"></param>
        /// <param name="_propertyName"></param>
        /// <param name="_value"></param>
        public static void SetComplexProperty(object _object, string _propertyName, object _value)
        {
            if (IsIncludeListChildItemFilter(_propertyName))
            {
                string _childName = _propertyName.Substring(0, _propertyName.IndexOf("["));
                object _child = GetProperty(_object, _childName);

                string _childItemFilter = _propertyName.Substring(_propertyName.IndexOf("["));
                SetChildListItemPropertyValue(_child, _childItemFilter, _value);
            }
            else
            {
                SetProperty(_object, _propertyName, _value, true);
            }
        }
        #endregion

        /// <summary>
        /// 设置指定条件搜索集合Id中的属性值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_list"></param>
        /// <param name="_valuePropertyName">搜索属性名称</param>
        /// <param name="_value">值</param>
        /// <param name="_searchPropertyName">　匹配属性名称</param>
        /// <param name="_searchValues">　匹配值（多个按逗号分开）</param>
        public static void SetListItemValue<T>(List<T> _list, string _valuePropertyName, string _value, string _searchPropertyName, string _searchValues)
        {
            if (string.IsNullOrEmpty(_searchValues) || _list == null) return;
            string[] _asSearch = _searchValues.Split(new char[] { ',' });
            foreach (T _t in _list)
            {
                string _iId = GetValue<string>(_t, _searchPropertyName);
                if (Tool.ArrayExistValue(_asSearch, _iId, false))
                {
                    SetProperty(_t, _valuePropertyName, _value);
                }
            }
        }

        /// <summary>
        /// 获取父属性的引用
        /// </summary>
        /// <param name="_obj"></param>
        /// <param name="_propertyName"></param>
        /// <param name="_isCreateWhenNull"></param>
        /// <returns></returns>
        public static object GetPropertyParent(object _obj, string _propertyName, bool _isCreateWhenNull = true)
        {
            // Empty entries are dropped, so "A..B" counts as two segments. Splitting happens
            // before any bracket is read, so a filter value here must not contain a dot.
            string[] asPath = _propertyName.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            for (int m = 0; m < asPath.Length - 1; m++)
            {
                string _propName = asPath[m];
                Type _type = _obj.GetType();
                PropertyInfo _property = null;
                // Only the part before '[' names the property. Type.GetProperty without binding
                // flags finds public properties only, so private members that GetProperty can read
                // cannot be walked here.
                if (_propName.IndexOf("[") > 0)
                {
                    string _name = _propName.Substring(0, _propName.IndexOf("["));
                    _property = _type.GetProperty(_name);
                }
                else
                {
                    _property = _type.GetProperty(_propName);
                }

                if (_property == null) return null;

                object _child = GetProperty(_obj, _property.Name);
                if (_child == null)
                {
                    if (_isCreateWhenNull) _child = Assemble.CreateInstance(_property.PropertyType);
                    else return null;
                }
                SetProperty(_obj, _property.Name, _child);

                #region 如果是List,定位到实例，或按Filter新建实现
                if (_propName.IndexOf("[") > 0)
                {
                    SummaryExpressionInfo _sei = GetSummaryExpressionInfo(_propName);
                    // The member must enumerate as IEnumerable<object> and be a generic list type,
                    // because the item type of a new entry is the first generic argument of the
                    // list's runtime type. Example: for a List<Line> with no "Code=A" item, a new
                    // Line gets its Code set from "A" through SetProperty's conversion and is
                    // handed to Assemble.Call with the method name Add.
                    List<object> _list = ConvertObjectToList<object>(_child);
                    object _item = GetChildObject<object>(_list, _sei.FieldName, _sei.FieldValue);
                    if (_item == null)
                    {
                        if (_isCreateWhenNull)
                        {
                            Type _itemType = _child.GetType().GetGenericArguments()[0];
                            _item = Assemble.CreateInstance(_itemType);
                            SetProperty(_item, _sei.FieldName, _sei.FieldValue);
                            Assemble.Call(_child, "Add", _item);
                        }
                        else
                        {
                            return null;
                        }
                    }

                    // The matched or created item, not the list itself, becomes the object for the
                    // next segment.
                    _child = _item;
                }
                #endregion

                _obj = _child;
            }

            return _obj;
        }

        /// <summary>
        /// 获取属性指利用的引用
        /// </summary>
        /// <param name="_obj"></param>
        /// <param name="_propertyName"></param>
        /// <returns></returns>
        public static object GetPropertyObject(object _obj, string _propertyName)
        {
            string[] asPath = _propertyName.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            for (int m = 0; m < asPath.Length; m++)
            {
                string _propName = asPath[m];
                Type _type = _obj.GetType();
                PropertyInfo _property = _type.GetProperty(_propName);
                if (_property == null) return null;

                object _child = GetProperty(_obj, _propName);
                if (_child == null) _child = Assemble.CreateInstance(_property.PropertyType);
                SetProperty(_obj, _propName, _child);                

                _obj = _child;
            }

            return _obj;
        }

        /// <summary>
        /// 刷新实体对象,将原始数据数据对象中的属性值覆盖到新增对象中相应的属性,返回新的数据对象
        /// </summary>
        /// <param name="_src">原始数据对象</param>
        public static T CreateObject<S, T>(S _src) where S : class, new()
            where T : class, new()
        {
            if (_src == null) return default(T);
            return RefreshObject<T, S>(Activator.CreateInstance<T>(), _src);
        }

        /// <summary>
        /// 刷新实体对象,将原始数据数据对象中的属性值覆盖到新增对象中相应的属性,返回更新后的数据对象
        /// </summary>
        /// <param name="_srcData">原始数据对象</param>
        /// <param name="_newData">要覆盖的新的数据</param>
        public static S RefreshObject<S, N>(S _srcData, N _newData) where S : class, new()
            where N : class, new()
        {
            if (_newData == null) return default(S);

            Type _srcType = typeof(S);
            PropertyInfo[] _srcProperty = _srcType.GetProperties();
            foreach (PropertyInfo _p in _srcProperty)
            {
                object _val = GetProperty(_newData, _p.Name);
                SetProperty(_srcData, _p.Name, _val);
            }
            return _srcData;
        }

        /// <summary>
        /// 排序　如"BeginDate desc,EndDate asc"
        /// </summary>
        public static List<T> Sort<T>(List<T> _list, string _sortRules) where T : class
        {
            return Sort<T>(_list, _sortRules, true);
        }

        /// <summary>
        /// 排序　如"BeginDate desc,EndDate asc"
        /// </summary>
        public static List<T> Sort<T>(List<T> _list, string _sortRules, bool _isCreateNewInstance) where T : class
        {
            return Sort<T>(_list, _sortRules, typeof(string), _isCreateNewInstance);
        }

        /// <summary>
        /// 排序　如"BeginDate desc,EndDate asc"
        /// </summary>
        public static List<T> Sort<T>(List<T> _list, string _sortRules, Type _type, bool _isCreateNewInstance) where T : class
        {
            string[] _asSortRules = _sortRules.Split(',');
            DataTable _dt = new DataTable();
            foreach (var _s in _asSortRules)
            {
                string[] _asSortRule = _s.Split(' ');
                DataColumn _dc = new DataColumn(_asSortRule[0], _type);

                _dt.Columns.Add(_dc);
            }

            DataColumn _dcRecno = new DataColumn("Recno", typeof(int));
            _dt.Columns.Add(_dcRecno);

            for (int m = 0; m < _list.Count; m++)
            {
                DataRow _drData = _dt.NewRow();
                _drData["Recno"] = m;
                foreach (var _s in _asSortRules)
                {
                    string[] _asSortRule = _s.Split(' ');
                    string _col = _asSortRule[0];

                    // A null member is stored as DBNull, which sorts before every value.
                    object _val = GetProperty(_list[m], _col);
                    _drData[_col] = _val == null ? DBNull.Value : (object)_val.ToString();
                }

                _dt.Rows.Add(_drData);
            }

            DataView _dv = _dt.DefaultView;
            // Appending "Recno ASC" as the last key keeps items with equal keys in their original
            // order.
            _dv.Sort = _sortRules + ",Recno ASC";

            List<T> _listTemp = new List<T>();
            for (int m = 0; m < _dv.Count; m++)
            {
                // Each view row gives back an original index, so the output holds the same
                // objects, now in sorted order.
                int _recno = int.Parse(_dv[m]["Recno"].ToString());
                _listTemp.Add(_list[_recno]);
            }

            // In-place mode empties the caller's list and refills it in sorted order, so every
            // holder of that list sees the new order and the same instance is returned. Otherwise
            // the original list is left as it was.
            if (!_isCreateNewInstance)
            {
                while (_list.Count > 0)
                {
                    _list.RemoveAt(0);
                }

                foreach (T _t in _listTemp)
                {
                    _list.Add(_t);
                }

                _listTemp = _list;
            }

            return _listTemp;
        }

        /// <summary>
        /// 主从对象关联处理
        /// </summary>
        /// <typeparam name="M">主体类</typeparam>
        /// <typeparam name="N">关联类</typeparam>
        /// <param name="_primarylist">主体列表</param>
        /// <param name="_chList">关联列表</param>
        /// <param name="_propertyName">主体列表关联属性</param>
        /// <param name="_primaryLinkName">主体列表与关联列表的一对一关联主列名</param>
        /// <param name="_childLinkName">主体列表与关联列表的一对一关联子列名</param>
        public static void JoinPrimaryChild<M, N>(List<M> _primarylist, List<N> _chList, string _propertyName, string _primaryLinkName,
            string _childLinkName)
            where M : class, new()
            where N : class, new()
        {
            // Decided once from the declared type M by the property type's name, not from each
            // item's current value.
            bool _isListProperty = IsList(typeof(M), _propertyName);

            foreach (M _p in _primarylist)
            {
                object _pList = GetProperty(_p, _propertyName);
                List<N> _childs = _pList as List<N>;

                if (_isListProperty && _childs == null)
                {
                    _childs = new List<N>();
                    SetProperty(_p, _propertyName, _childs);
                }

                // A comma anywhere in _primaryLinkName selects compound mode, and the child names
                // are then split the same way.
                if (_primaryLinkName.IndexOf(",") < 0) // 单一关联字段
                {
                    // In single-key mode the key values are read with GetProperty and ToString, so
                    // neither a primary nor any child may hold null there. The compound branch
                    // reads through GetValue<string>, where null compares as "".
                    string _valPrim = GetProperty(_p, _primaryLinkName).ToString();
                    foreach (N _t in _chList)
                    {
                        string _val = GetProperty(_t, _childLinkName).ToString();
                        if (_valPrim.Equals(_val))
                        {
                            if (_isListProperty)
                            {
                                _childs.Add(_t);
                            }
                            else
                            {
                                SetProperty(_p, _propertyName, _t);
                                break;
                            }
                        }
                    }
                }
                else //复合关联字段
                {
                    string[] _asPrimaRelaCN = _primaryLinkName.Split(',');
                    string[] _asChRelaCN = _childLinkName.Split(',');
                    // Example: "OrderId,LineNo" against "Id,Line" compares OrderId with Id and
                    // LineNo with Line, and every pair must be equal. Differing counts throw
                    // before any child is examined.
                    if (_asPrimaRelaCN.Length != _asChRelaCN.Length) throw new Exception("primary link field and child link field must is same count！");
                    string[] _asRelaVal = new string[_asPrimaRelaCN.Length];
                    for (int i = 0; i < _asPrimaRelaCN.Length; i++)
                    {
                        _asRelaVal[i] = GetValue<string>(_p, _asPrimaRelaCN[i]);
                    }

                    foreach (N _t in _chList)
                    {
                        bool _bRela = true;
                        for (int i = 0; i < _asChRelaCN.Length; i++)
                        {
                            string _val = GetValue<string>(_t, _asChRelaCN[i]);
                            if (!_asRelaVal[i].Equals(_val))
                            {
                                _bRela = false;
                                break;
                            }
                        }

                        if (_bRela)
                        {
                            if (_isListProperty)
                            {
                                _childs.Add(_t);
                            }
                            else
                            {
                                SetProperty(_p, _propertyName, _t);
                                break;
                            }
                        }
                    }
                }
            }
        }

        #region 通用对象转为树节点

        /// <summary>
        /// 将数据集合转变成树行集合对象
        /// </summary>
        /// <typeparam name="T">数据对象类型</typeparam>
        /// <param name="_srcList">数据对象集合</param>
        /// <param name="_typeColName">数据对象的节点类别属性名称</param>
        /// <param name="_idColName">数据对象的节点 Id 属性名称</param>
        /// <param name="_textColName">数据对象的节点名称属性名称</param>
        /// <param name="_parentColName">数据对象的节点父级 Id 属性名称</param>
        /// <param name="_tipColName">数据对象的节点提示属性名称</param>
        /// <param name="_idxColName">数据对象的节点提示属性名称</param>
        /// <param name="_isAttachment">是否放入数据源对象</param>
        /// <returns>返回树行集合对象，DTree 可以直接应用该行集合对象绑定相应的树</returns>
        public static List<TreeRowData> ConvertListToTreeRowList<T>(List<T> _srcList, string _typeColName, string _idColName, string _textColName,
            string _parentColName, string _tipColName, string _idxColName, bool _isAttachmentSource)
            where T : class, new()
        {
            // Converts each item using only the basic columns, passing null for the folder, check,
            // icon and status names.
            return ConvertListToTreeRowList<T>(_srcList, _typeColName, _idColName, _textColName, _parentColName, _tipColName,
                _idxColName, null, null, null, null,
                null,
                _isAttachmentSource);
        }

        /// <summary>
        /// 将数据集合转变成树行集合对象
        /// </summary>
        /// <typeparam name="T">数据对象类型</typeparam>
        /// <param name="_srcList">数据对象集合</param>
        /// <param name="_typeColName">数据对象的节点类别属性名称</param>
        /// <param name="_idColName">数据对象的节点 Id 属性名称</param>
        /// <param name="_textColName">数据对象的节点名称属性名称</param>
        /// <param name="_parentColName">数据对象的节点父级 Id 属性名称</param>
        /// <param name="_tipColName">数据对象的节点提示属性名称</param>
        /// <param name="_idxColName">数据对象的节点提示属性名称</param>
        /// <param name="_isAttachment">是否放入数据源对象</param>
        /// <returns>返回树行集合对象，DTree 可以直接应用该行集合对象绑定相应的树</returns>
        public static List<TreeRowData> ConvertListToTreeRowList<T>(List<TreeRowData> _list, List<T> _srcList, string _typeColName, string _idColName, string _textColName,
            string _parentColName, string _tipColName, string _idxColName, bool _isAttachmentSource)
            where T : class, new()
        {
            // Appends to _list, or to a new list when _list is null, using only the basic columns.
            return ConvertListToTreeRowList<T>(_list, _srcList, _typeColName, _idColName, _textColName, _parentColName, _tipColName,
                _idxColName, null, null, null, null,
                null,
                _isAttachmentSource);
        }

        /// <summary>
        /// 将数据对象转变成树行对象
        /// </summary>
        /// <typeparam name="T">数据对象类型</typeparam>
        /// <param name="_data">数据对象</param>
        /// <param name="_typeColName">数据对象的节点类别属性名称</param>
        /// <param name="_idColName">数据对象的节点 Id 属性名称</param>
        /// <param name="_textColName">数据对象的节点名称属性名称</param>
        /// <param name="_parentColName">数据对象的节点父级 Id 属性名称</param>
        /// <param name="_tipColName">数据对象的节点提示属性名称</param>
        /// <param name="_idxColName">数据对象的节点提示属性名称</param>
        /// <param name="_isAttachment">是否放入数据源对象</param>
        /// <returns>返回应用DTree的树形行数据对象</returns>
        public static TreeRowData ConvertDataToTreeRow<T>(T _data, string _typeColName, string _idColName, string _textColName,
            string _parentColName, string _tipColName, string _idxColName, bool _isAttachmentSource)
            where T : class, new()
        {
            // Converts one item without the folder, check, icon and status columns.
            return ConvertDataToTreeRow<T>(_data, _typeColName, _idColName, _textColName, _parentColName, _tipColName,
                _idxColName, null, null, null, null, null, _isAttachmentSource);
        }

        /// <summary>
        /// 将数据集合转变成树行集合对象
        /// </summary>
        /// <typeparam name="T">数据对象类型</typeparam>
        /// <param name="_srcList">数据对象集合</param>
        /// <param name="_typeColName">数据对象的节点类别属性名称</param>
        /// <param name="_idColName">数据对象的节点 Id 属性名称</param>
        /// <param name="_textColName">数据对象的节点名称属性名称</param>
        /// <param name="_parentColName">数据对象的节点父级 Id 属性名称</param>
        /// <param name="_tipColName">数据对象的节点提示属性名称</param>
        /// <param name="_idxColName">数据对象的节点顺序属性名称</param>
        /// <param name="_folderCN">数据对象的节点是否文件夹属性名称</param>
        /// <param name="_checkCN">数据对象的节点是否可选属性名称</param>
        /// <param name="_iconExpandedCN">数据对象的节点在展开状态下的图片地址属性名称</param>
        /// <param name="_iconCollapsedCN">数据对象的在节点折叠状态下的图片地址属性名称</param>
        /// <param name="_statusCN">数据对象的节点状态属性名称</param>
        /// <param name="_isAttachmentSource">是否放入数据源对象</param>
        /// <returns>返回树行集合对象，DTree 可以直接应用该行集合对象绑定相应的树</returns>
        public static List<TreeRowData> ConvertListToTreeRowList<T>(List<T> _srcList, string _typeColName, string _idColName, string _textColName,
            string _parentColName, string _tipColName, string _idxColName, string _folderCN, string _checkCN, string _iconExpandedCN, string _iconCollapsedCN,
            string _statusCN, bool _isAttachmentSource)
            where T : class, new()
        {
            // Builds a new list with one TreeRowData per source item, in source order, each made
            // by ConvertDataToTreeRow.
            List<TreeRowData> _list = new List<TreeRowData>();
            foreach (var _s in _srcList)
            {
                var _data = ConvertDataToTreeRow<T>(_s, _typeColName, _idColName, _textColName, _parentColName, _tipColName,
                    _idxColName, _folderCN, _checkCN, _iconExpandedCN, _iconCollapsedCN, _statusCN,
                    _isAttachmentSource);
                _list.Add(_data);
            }
            return _list;
        }

        /// <summary>
        /// 将数据集合转变成树行集合对象
        /// </summary>
        /// <typeparam name="T">数据对象类型</typeparam>
        /// <param name="_srcList">数据对象集合</param>
        /// <param name="_typeColName">数据对象的节点类别属性名称</param>
        /// <param name="_idColName">数据对象的节点 Id 属性名称</param>
        /// <param name="_textColName">数据对象的节点名称属性名称</param>
        /// <param name="_parentColName">数据对象的节点父级 Id 属性名称</param>
        /// <param name="_tipColName">数据对象的节点提示属性名称</param>
        /// <param name="_idxColName">数据对象的节点顺序属性名称</param>
        /// <param name="_folderCN">数据对象的节点是否文件夹属性名称</param>
        /// <param name="_checkCN">数据对象的节点是否可选属性名称</param>
        /// <param name="_iconExpandedCN">数据对象的节点在展开状态下的图片地址属性名称</param>
        /// <param name="_iconCollapsedCN">数据对象的在节点折叠状态下的图片地址属性名称</param>
        /// <param name="_statusCN">数据对象的节点状态属性名称</param>
        /// <param name="_isAttachmentSource">是否放入数据源对象</param>
        /// <returns>返回树行集合对象，DTree 可以直接应用该行集合对象绑定相应的树</returns>
        public static List<TreeRowData> ConvertListToTreeRowList<T>(List<TreeRowData> _list, List<T> _srcList, string _typeColName, string _idColName, string _textColName,
            string _parentColName, string _tipColName, string _idxColName, string _folderCN, string _checkCN, string _iconExpandedCN, string _iconCollapsedCN,
            string _statusCN, bool _isAttachmentSource)
            where T : class, new()
        {
            // Same as the overload above, but appends to the given list, creating one when it is
            // null, and returns that list.
            if (_list == null) _list = new List<TreeRowData>();
            foreach (var _s in _srcList)
            {
                var _data = ConvertDataToTreeRow<T>(_s, _typeColName, _idColName, _textColName, _parentColName, _tipColName,
                   _idxColName, _folderCN, _checkCN, _iconExpandedCN, _iconCollapsedCN, _statusCN,
                   _isAttachmentSource);
                _list.Add(_data);
            }
            return _list;
        }

        /// <summary>
        /// 将数据对象转变成树行对象
        /// </summary>
        /// <typeparam name="T">数据对象类型</typeparam>
        /// <param name="_srcData">数据对象</param>
        /// <param name="_typeColName">数据对象的节点类别属性名称</param>
        /// <param name="_idColName">数据对象的节点 Id 属性名称</param>
        /// <param name="_textColName">数据对象的节点名称属性名称</param>
        /// <param name="_parentColName">数据对象的节点父级 Id 属性名称</param>
        /// <param name="_tipColName">数据对象的节点提示属性名称</param>
        /// <param name="_idxColName">数据对象的节点顺序属性名称</param>
        /// <param name="_folderCN">数据对象的节点是否文件夹属性名称</param>
        /// <param name="_checkCN">数据对象的节点是否可选属性名称</param>
        /// <param name="_iconExpandedCN">数据对象的节点在展开状态下的图片地址属性名称</param>
        /// <param name="_iconCollapsedCN">数据对象的在节点折叠状态下的图片地址属性名称</param>
        /// <param name="_statusCN">数据对象的节点状态属性名称</param>
        /// <param name="_isAttachmentSource">是否放入数据源对象</param>
        /// <returns>返回应用DTree的树形行数据对象</returns>
        public static TreeRowData ConvertDataToTreeRow<T>(T _srcData, string _typeColName, string _idColName, string _textColName,
            string _parentColName, string _tipColName, string _idxColName, string _folderCN, string _checkCN, string _iconExpandedCN, string _iconCollapsedCN,
            string _statusCN, bool _isAttachmentSource)
            where T : class, new()
        {
            TreeRowData _row = new TreeRowData();

            BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.GetField |
                    BindingFlags.GetProperty;
            PropertyInfo pi = null;
            Type _type = _srcData.GetType();


            object _val = null;
            if (!string.IsNullOrEmpty(_typeColName))
            {
                pi = _type.GetProperty(_typeColName, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.Type = _val.ToString();
                }
                else
                {
                    // Only the type column falls back to a literal: when no property has that
                    // name, the name itself becomes the Type, so passing "folder" gives every row
                    // the Type "folder".
                    _row.Type = _typeColName;
                }
            }

            if (!string.IsNullOrEmpty(_idColName))
            {
                pi = _type.GetProperty(_idColName, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.Id = _val.ToString();
                }
            }

            if (!string.IsNullOrEmpty(_textColName))
            {
                pi = _type.GetProperty(_textColName, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.Text = _val.ToString();
                }
            }

            if (!string.IsNullOrEmpty(_parentColName))
            {
                pi = _type.GetProperty(_parentColName, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.ParentId = _val.ToString();
                }
            }
            if (!string.IsNullOrEmpty(_tipColName))
            {
                pi = _type.GetProperty(_tipColName, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.Tip = _val.ToString();
                }
            }

            if (!string.IsNullOrEmpty(_idxColName))
            {
                pi = _type.GetProperty(_idxColName, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null)
                    {
                        string _sIdx = _val.ToString();
                        // The index is parsed with int.Parse, so it must be whole-number text: "3"
                        // gives Idx 3 and "3.0" throws.
                        if (!string.IsNullOrEmpty(_sIdx)) _row.Idx = int.Parse(_sIdx);
                    }
                }
            }

            if (!string.IsNullOrEmpty(_folderCN))
            {
                pi = _type.GetProperty(_folderCN, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.IsFolder = _val.ToString();
                }
            }

            if (!string.IsNullOrEmpty(_checkCN))
            {
                pi = _type.GetProperty(_checkCN, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.Checked = _val.ToString();
                }
            }

            if (!string.IsNullOrEmpty(_iconExpandedCN))
            {
                pi = _type.GetProperty(_iconExpandedCN, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.IconExpanded = _val.ToString();
                }
            }

            if (!string.IsNullOrEmpty(_iconCollapsedCN))
            {
                pi = _type.GetProperty(_iconCollapsedCN, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.IconCollapsed = _val.ToString();
                }
            }

            if (!string.IsNullOrEmpty(_statusCN))
            {
                pi = _type.GetProperty(_statusCN, bindingAttr);
                if (pi != null)
                {
                    _val = pi.GetValue(_srcData, null);
                    if (_val != null) _row.Status = _val.ToString();
                }
            }

            // A public static property named IsFolder, matched ignoring case, overrides the
            // IsFolder value taken from _folderCN. These flags do not find instance properties,
            // and for a static property the instance passed to GetValue is ignored.
            BindingFlags bindingAttr2 = BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase;
            pi = _type.GetProperty("IsFolder", bindingAttr2);
            if (pi != null)
            {
                _val = pi.GetValue(_srcData, null);
                if (_val != null) 
                { 
                    _row.IsFolder = _val.ToString(); 
                }
            }

            // When requested, the row keeps a reference to the source object itself.
            if (_isAttachmentSource) _row.Source = _srcData;

            return _row;
        }
        #endregion

        #region 通用对象转换
        /// <summary>
        /// 将静态列表对象的名称与值放入一个数据对象中（此对象的属性名为静态列表对象名称,值为属性的值）
        /// </summary>
        /// <typeparam name="T">数据对象类型</typeparam>
        /// <param name="_srcData">数据源对象</param>
        /// <param name="_optionList">静态列表</param>
        /// <param name="_propertyName">提供名称的属性名称</param>
        /// <param name="_valueName">提供值的属性名称</param>
        /// <returns>返回数据对象</returns>
        public static T ConvertOptionListToData<T>(T _srcData, object _optionList, string _propertyName, string _valueName)
            where T : class, new()
        {
            // A null option list returns a fresh T, discarding any _srcData passed in.
            if (_optionList == null) return Activator.CreateInstance<T>();

            // The list must enumerate as IEnumerable<object>, which a List of any class type does
            // through covariance.
            IEnumerable<object> _opList = _optionList as IEnumerable<object>;
            if (_srcData == null) _srcData = Assemble.CreateInstance(typeof(T)) as T;
            foreach (var _op in _opList)
            {
                object _pName = GetValue<object>(_op, _propertyName);
                object _pValue = GetValue<object>(_op, _valueName);
                Entity.SetProperty(_srcData, _pName.ToString(), _pValue);
            }

            return _srcData;
        }

        /// <summary>
        /// 将数据列表转换成泛型集合对象
        /// </summary>
        /// <typeparam name="T">泛型类型</typeparam>
        /// <param name="_list">数据列表</param>
        /// <returns>返回泛型对象的集合结果</returns>
        public static List<T> ConvertObjectToList<T>(object _list) where T : class
        {
            if (_list == null) return new List<T>();

            IEnumerable<object> _iEnum = _list as IEnumerable<object>;
            List<T> _listData = new List<T>();
            // Each item is cast to T, so an item of another type throws InvalidCastException.
            foreach (T _v in _iEnum)
            {
                _listData.Add(_v);
            }

            return _listData;
        }

        /// <summary>
        /// 将泛型类的集合对象转换为 Object 对象集合
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="_list">类的泛型集合对象</param>
        /// <returns>返回 Object 对象集合</returns>
        public static List<object> ConvertToObjectList<T>(List<T> _list) where T : class
        {
            // Copies the references into a new List<object>, and null gives an empty list.
            if (_list == null) return new List<object>();

            List<object> _listObj = new List<object>();
            foreach (var _t in _list)
            {
                _listObj.Add(_t);
            }
            return _listObj;
        }

        /// <summary>
        /// 判断属性名称是否为列表类
        /// </summary>
        /// <param name="_type">数据类型</param>
        /// <param name="_propertyName">数据属性名称</param>
        /// <returns>true 或 false</returns>
        public static bool IsList(Type _type, string _propertyName)
        {
            PropertyInfo[] _pis = _type.GetProperties();
            foreach (var _pi in _pis)
            {
                if (_pi.Name.Equals(_propertyName))
                {
                    string _typeName = _type.GetProperty(_propertyName).PropertyType.Name;
                    if (_typeName.Length > 5 && _typeName.Substring(0, 4) == "List")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 获取列表项的类型
        /// </summary>
        /// <param name="_listType">列表类型</param>
        /// <returns>属性项的类型值</returns>
        public static Type GetListItemType(Type _listType)
        {
            // Casts the result of invoking GetGenericArguments through Assemble.Call to Type[] and
            // takes the first element, so _listType must be a constructed generic type.
            object _type = Assemble.Call(_listType, "GetGenericArguments");
            return ((Type[])_type)[0];
        }

        /// <summary>
        /// 转换泛型列表为字典
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="_list">泛型列表</param>
        /// <param name="_idPropertyName">对象中作为字典健的属性名</param>
        /// <returns>泛型字典(多健，需用','号分离的)</returns>
        public static Dictionary<string, T> ConvertListToDictionary<T>(System.Collections.IList _list, string _idPropertyName)
            where T : class
        {
            if (_list == null || _list.Count == 0) return new Dictionary<string, T>();

            Dictionary<string, T> _dicData = new Dictionary<string, T>();
            bool _isMultiKey = _idPropertyName.IndexOf(",") > 0;
            string[] _asPropName = null;
            foreach (T _data in _list)
            {
                if (!_isMultiKey)
                {
                    string _id = GetValue<string>(_data, _idPropertyName);
                    if (!_dicData.ContainsKey(_id))
                    {
                        _dicData.Add(_id, _data);
                    }
                }
                else //多键
                {
                    // The key names are split once, on the first item that needs them, and reused
                    // for the rest.
                    if (_asPropName == null) _asPropName = _idPropertyName.Split(m_sp2);
                    string _id = "";
                    foreach (var _s in _asPropName)
                    {
                        string _val = GetValue<string>(_data, _s);
                        _id = _id+"_"+ _val;
                    }
                    // Each value was written with a '_' in front, so dropping the first character
                    // removes only the leading separator.
                    if(!string.IsNullOrEmpty(_id))_id=_id.Substring(1);
                    if (!_dicData.ContainsKey(_id))
                    {
                        _dicData.Add(_id, _data);
                    }
                }
            }

            return _dicData;
        }

        /// <summary>
        /// 转换泛型列表为整数关键字为索引的字典
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="_list">泛型列表</param>
        /// <param name="_idPropertyName">对象中作为字典健的属性名</param>
        /// <returns>泛型字典</returns>
        public static Dictionary<int, T> ConvertListToIntDictionary<T>(System.Collections.IList _list, string _idPropertyName)
            where T : class
        {
            if (_list == null || _list.Count == 0) return new Dictionary<int, T>();

            Dictionary<int, T> _dicData = new Dictionary<int, T>();
            int _id;
            foreach (T _data in _list)
            {
                _id = GetValue<int>(_data, _idPropertyName);
                if (!_dicData.ContainsKey(_id))
                {
                    _dicData.Add(_id, _data);
                }
            }

            return _dicData;
        }

        /// <summary>
        /// 转换泛型列表为长整数关键字为索引的字典
        /// </summary>
        /// <typeparam name="T">泛型</typeparam>
        /// <param name="_list">泛型列表</param>
        /// <param name="_idPropertyName">对象中作为字典健的属性名</param>
        /// <returns>泛型字典</returns>
        public static Dictionary<long, T> ConvertListToLongDictionary<T>(System.Collections.IList _list, string _idPropertyName)
            where T : class
        {
            if (_list == null || _list.Count == 0) return new Dictionary<long, T>();

            Dictionary<long, T> _dicData = new Dictionary<long, T>();
            long _id;
            foreach (T _data in _list)
            {
                _id = GetValue<long>(_data, _idPropertyName);
                if (!_dicData.ContainsKey(_id))
                {
                    _dicData.Add(_id, _data);
                }
            }

            return _dicData;
        }
        #endregion

        #region 对象列表集合修改状态管理支持类
        /// <summary>
        /// 按指定特定规则生成修改后的数据记录列表 [注意：直接修改原始数据列表本身(_srcList) ]
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_srcList">当前数据列表</param>
        /// <param name="_initList">初始化的数据列表</param>
        /// <param name="_idPropertyName">在列表中作为判断将该记录存在与否的 Id 属性名称</param>
        /// <param name="_statusColName">修改状态属性名称</param>
        /// <param name="_compareHandler">比较处理函数</param>
        /// <param name="_isIncluedDeleted">是否包含已删除记录</param>
        /// <returns></returns>
        public static List<T> GetModifyList<T>(List<T> _srcList, List<T> _initList, string _idPropertyName,
            string _statusColName, Delegates.EntityCompareDelegate<T> _compareHandler, string _exFields, bool _isIncluedDeleted)
            where T : class
        {
            Dictionary<string, T> _dicInitData = ConvertListToDictionary<T>(_initList, _idPropertyName);

            // For a status path such as "State.Flag", each item's State object is created first
            // when it is null, because SetProperty reads every intermediate segment and needs it
            // to exist. Only the first segment is prepared this way; deeper intermediates are not.
            if (_statusColName.IndexOf(".") > 0)
            {
                string _parentCN = _statusColName.Substring(0, _statusColName.IndexOf("."));
                foreach (var _t in _srcList)
                {
                    object _obj = GetProperty(_t, _parentCN);
                    if (_obj == null)
                    {
                        // Type.GetProperty without flags sees public properties only, so the first
                        // status segment must be a public property.
                        PropertyInfo _pi = _t.GetType().GetProperty(_parentCN);
                        _obj = Assemble.CreateInstance(_pi.PropertyType);
                        SetProperty(_t, _parentCN, _obj);
                    }
                }
            }

            List<T> _listModify = new List<T>();
            //(1)寻找新加的行
            for (int m = 0; m < _srcList.Count; m++)
            {
                T _data = _srcList[m];
                object _id = GetProperty(_data, _idPropertyName);
                // An item with no id at all also counts as new. Otherwise the id is compared as
                // text, so 5 and "5" are the same id.
                if (_id == null || (_id != null && !_dicInitData.ContainsKey(_id.ToString())))
                {
                    //添加后_srcData有可能Id为null 
                    SetComplexProperty(_data, _statusColName, "new");
                    _listModify.Add(_data);
                    // Removing the item and stepping m back by one keeps the loop on the element
                    // that slides into position m.
                    _srcList.RemoveAt(m);
                    m--;
                }
            }

            //(2)寻找删除的行
            if (_isIncluedDeleted)
            {
                // Built after step one, so this map holds only current items whose ids were found
                // in the snapshot.
                Dictionary<string, T> _dicSrcData = ConvertListToDictionary<T>(_srcList, _idPropertyName);
                foreach (T _data in _initList)
                {
                    object _id = GetProperty(_data, _idPropertyName);
                    // Snapshot items must have a non-null id, because its ToString is taken
                    // directly.
                    if (!_dicSrcData.ContainsKey(_id.ToString()))
                    {
                        SetComplexProperty(_data, _statusColName, "delete");
                        _listModify.Add(_data);                        
                    }
                }
            }

            //(3)寻找修改过的行
            foreach (T _data in _srcList)
            {
                // Every remaining item has a non-null id, since items without one were moved out
                // in step one.
                string _id = GetProperty(_data, _idPropertyName).ToString();
                if (_dicInitData.ContainsKey(_id))
                {
                    T _initData = _dicInitData[_id];
                    // The handler receives the snapshot item first and the current item second,
                    // and true means the item has changed.
                    if (_compareHandler.Invoke(_initData, _data, _exFields))
                    {
                        SetComplexProperty(_data, _statusColName, "update");
                        _listModify.Add(_data);
                    }
                }
            }

            return _listModify;
        }

        /// <summary>
        /// 拆分修改集合为三个集合(新增、修改、删除)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_srcList">原集合</param>
        /// <param name="_modifyStatusPropertyName">修改状态属性字段名称</param>
        /// <returns></returns>
        public static ModifySplitResult<T> SplitModifyList<T>(List<T> _srcList, string _modifyStatusPropertyName) where T : class
        {
            ModifySplitResult<T> _sr = new ModifySplitResult<T>();
            foreach (var _t in _srcList)
            {
                object _prop = GetProperty(_t, _modifyStatusPropertyName);
                if (_prop == null) { continue; }
                switch (_prop.ToString())
                {
                    case "new":
                    case "add":
                    case "insert":
                        _sr.NewList.Add(_t);
                        break;
                    case "update":
                        _sr.UpdateList.Add(_t);
                        break;
                    case "delete":
                        _sr.DeleteList.Add(_t);
                        break;
                }
            }
            return _sr;
        }
        #endregion
       
        #region 通用列表转换字符串
        /// <summary>
        /// 将指定列的列值组织为用于SQL查询的IN模式的列值（过滤重复记录，会取最后一个）
        /// </summary>
        /// <param name="_list">泛型集合对象</param>
        /// <param name="_idColName">列名称</param>
        /// <param name="_isIncludeSign">数据是否包含标志，如字符串需要用引号包含</param>
        /// <returns>返回字符串</returns>
        public static string GetIDS<T>(List<T> _list, string _idColName, bool _isIncludeSign)
            where T : class, new()
        {
            // Joins ids without a filter; the five-argument overload does the work.
            return GetIDS(_list, _idColName, null, null, _isIncludeSign);
        }

        /// <summary>
        /// 将指定列的列值组织为用于SQL查询的IN模式的列值（过滤重复记录，会取最后一个）
        /// </summary>
        /// <typeparam name="T">泛型集合对象</typeparam>
        /// <param name="_list">集合对象</param>
        /// <param name="_idColName">ID列名称</param>
        /// <param name="_filterColName">过滤列名称</param>
        /// <param name="_filterValue">过滤值</param>
        /// <param name="_isIncludeSign">数据是否包含标志，如字符串需要用引号包含</param>
        /// <returns>返回字符串</returns>
        public static string GetIDS<T>(List<T> _list, string _idColName, string _filterColName, string _filterValue, bool _isIncludeSign)
            where T : class, new()
        {
            string _ids = "";
            if (_list == null) return _ids;

            Dictionary<string, bool> _dic = new Dictionary<string, bool>();
            if (_filterValue == null) _filterValue = "";
            for (int m = 0; m < _list.Count; m++)
            {
                if (!string.IsNullOrEmpty(_filterColName))
                {
                    object _cVal = GetProperty(_list[m], _filterColName);
                    if (_cVal == null) _cVal = "";
                    if (_cVal.ToString() != _filterValue) continue;
                }
                string _val = GetProperty(_list[m], _idColName).ToString();
                if (!_dic.ContainsKey(_val))
                {
                    if (_isIncludeSign)
                    {
                        _ids += ",'" + _val + "'";
                    }
                    else
                    {
                        _ids += "," + _val;
                    }
                }

                _dic[_val] = true;
            }

            // Every entry starts with a comma, so dropping the first character removes the leading
            // separator, and an empty result stays "".
            if(!string.IsNullOrEmpty(_ids))_ids=_ids.Substring(1);

            return _ids;
        }

        /// <summary>
        /// 将指定列的列值组织为用于SQL查询的IN模式的列值（过滤重复记录，会取最后一个）
        /// </summary>
        /// <param name="_list">可列举集合</param>
        /// <param name="_textColName">文本列集合(文本列集合) 如("STName,CaseType(EName,CHName)")</param>
        /// <param name="_tailColName">补充列集合</param>
        /// <param name="_filterColName">　过滤字段</param>
        /// <param name="_filterValue">　过滤内容</param>
        /// <param name="_isIncludeSign">数据是否包含标志，如字符串需要用引号包含</param>
        /// <returns>字符串</returns>
        public static string GetValueString(object _list, string _textColName, string _tailColName,
            string _filterColName, string _filterValue, bool _isIncludeSign = false)
        {
            // Forwards with no separator, so the default comma is used.
            return GetValueString(_list, _textColName, _tailColName, _filterColName, _filterValue, null, _isIncludeSign);
        }

        /// <summary>
        /// 将指定列的列值组织为（过滤重复记录，会取最后一个）
        /// </summary>
        /// <param name="_list">集合对象</param>
        /// <param name="_textColName">文本列集合(文本列集合) 如("STName,CaseType(EName,CHName)")</param>
        /// <param name="_tailColName">补充列集合</param>
        /// <param name="_filterColName">过滤字段</param>
        /// <param name="_filterValue">过滤内容</param>
        /// <param name="_spChar">分割字符</param>
        /// <param name="_isIncludeSign">数据是否包含标志，如字符串需要用引号包含</param>
        /// <returns>字符串</returns>
        public static string GetValueString(object _list, string _textColName, string _tailColName,
            string _filterColName, string _filterValue, string _spChar, bool _isIncludeSign = false)
        {
            if (_list == null || string.IsNullOrEmpty(_list.ToString())) return "";

            StringBuilder _sb = new StringBuilder();
            if (_filterValue == null) _filterValue = "";
            string[] _asTailCol = null;
            if (string.IsNullOrEmpty(_spChar)) _spChar = ",";
            if (!string.IsNullOrEmpty(_tailColName)) _asTailCol = _tailColName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // The exact type name chooses the branch, so only a plain DataTable is read by
            // columns. Its named columns must exist, because the row indexer is used directly.
            if (_list.GetType().Name == "DataTable")
            {
                DataTable _dataTable = _list as DataTable;
                foreach (DataRow _dr in _dataTable.Rows)
                {
                    // A DBNull filter cell reads as "", the same as a null member in the object
                    // branch.
                    if (!string.IsNullOrEmpty(_filterColName) && _dr[_filterColName].ToString() != _filterValue.ToString()) continue;
                    string _val = _dr[_textColName].ToString();
                    if (string.IsNullOrEmpty(_val)) continue;

                    if (!_isIncludeSign)
                    {
                        _sb.Append(_spChar + _val.Trim());
                    }
                    else
                    {
                        _sb.Append(_spChar + "'" + _val.Trim() + "'");
                    }

                    if (string.IsNullOrEmpty(_tailColName)) continue;

                    // Tail values are always joined with commas, whatever _spChar is.
                    StringBuilder _sbTail = new StringBuilder();
                    foreach (var _s in _asTailCol)
                    {
                        string _val2 = _dr[_s].ToString();
                        if (!string.IsNullOrEmpty(_val2)) _sbTail.Append("," + _val2.Trim());
                    }
                    string _sTail = _sbTail.ToString();
                    if (!string.IsNullOrEmpty(_sTail))
                    {
                        _sb.AppendFormat("({0})", _sTail.Substring(1));
                    }
                }
            }
            else
            {
                // Other sources are read member by member with GetProperty, so a dotted name here
                // is followed as a path, which the DataTable branch does not do.
                List<object> _listO = ConvertObjectToList<object>(_list);
                foreach (object _o in _listO)
                {
                    if (!string.IsNullOrEmpty(_filterColName))
                    {
                        object _fVal = GetProperty(_o, _filterColName);
                        if (_fVal == null) _fVal = "";
                        if (_fVal.ToString() != _filterValue) continue;
                    }

                    object _val = GetProperty(_o, _textColName);
                    if (_val == null || string.IsNullOrEmpty(_val.ToString())) continue;

                    if (!_isIncludeSign)
                    {
                        _sb.Append(_spChar + _val.ToString().Trim());
                    }
                    else
                    {
                        _sb.Append(_spChar + "'" + _val.ToString().Trim() + "'");
                    }

                    if (string.IsNullOrEmpty(_tailColName)) continue;

                    StringBuilder _sbTail = new StringBuilder();
                    foreach (var _s in _asTailCol)
                    {
                        string _val2 = GetValue<string>(_o, _s);
                        if (!string.IsNullOrEmpty(_val2)) _sbTail.Append("," + _val2.Trim());
                    }
                    string _sTail = _sbTail.ToString();
                    if (!string.IsNullOrEmpty(_sTail))
                    {
                        _sb.AppendFormat("({0})", _sTail.Substring(1));
                    }
                }
            }

            string _str = _sb.ToString();
            if (!string.IsNullOrEmpty(_str)) _str = _str.Substring(1);
            return _str;
        }

        /// <summary>
        /// 将指定列的列值组织为（过滤重复记录，会取最后一个）
        /// </summary>
        /// <param name="_list">集合对象</param>
        /// <param name="_colName">文本列集合(文本列集合) 如("STName,CaseType(EName,CHName)")</param>
        /// <param name="_tailColName">补充列集合</param>
        /// <param name="_isIncludeSign">数据是否包含标志，如字符串需要用引号包含</param>
        /// <returns>字符串</returns>
        public static string GetValueString(object _list, string _colName, string _tailColName, bool _isIncludeSign = false)
        {
            // No filter is applied, so every entry with non-empty text takes part.
            return GetValueString(_list, _colName, _tailColName, null, null, _isIncludeSign);
        }

        /// <summary>
        /// 将指定列的列值组织为用于SQL查询的IN模式的列值（过滤重复记录，会取最后一个）
        /// </summary>
        /// <param name="_list">ID 值列表</param>
        /// <param name="_isIncludeSign">数据是否包含标志，如字符串需要用引号包含</param>
        /// <returns>字符串str1,str2</returns>
        public static string GetIDS(List<int> _list, bool _isIncludeSign)
        {
            string _ids = "";

            foreach (var _id in _list)
            {
                if (_isIncludeSign)
                {
                    _ids += ",'" + _id.ToString() + "'";
                }
                else
                {
                    _ids += "," + _id.ToString();
                }
            }
            if (!string.IsNullOrEmpty(_ids)) _ids = _ids.Substring(1);

            return _ids;
        }
        #endregion

        /// <summary>
        /// 获取结构型数据 （如：包含子记录集、孙记录集等子对象） 的源数据（原始数据）
        /// </summary>
        /// <typeparam name="P">主类型</typeparam>
        /// <typeparam name="C">子类型</typeparam>
        /// <typeparam name="N">孙类型</typeparam>
        /// <param name="_list">父类记录集</param>
        /// <param name="_childListName">子类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_childFilterName">子类过滤属性名称</param>
        /// <param name="_childFilterValue">子类过滤属性值</param>
        /// <param name="_nestListName">孙类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_nestFilterName">孙类过滤属性名称</param>
        /// <param name="_nestFilterValue">孙类过滤属性值</param>
        /// <returns></returns>
        public static List<P> GetSourceList<P, C, N>(List<P> _list,
            string _childListName, string _childFilterName, string _childFilterValue,
            string _nestListName, string _nestFilterName, string _nestFilterValue)
            where P : class
            where C : class
            where N : class
        {
            if (_list == null || string.IsNullOrEmpty(_list.ToString())) return new List<P>();

            foreach (var _p in _list)
            {
                List<C> _childs = GetProperty(_p, _childListName) as List<C>;
                if (_childs == null) continue;

                _childs = GetSourceList<C, N>(_childs,
                    _childFilterName, _childFilterValue,
                    _nestListName, _nestFilterName, _nestFilterValue);

                SetProperty(_p, _childListName, _childs);
            }

            return _list;
        }

        /// <summary>
        /// 获取结构型数据 （如：包含子记录集、孙记录集等子对象） 的源数据（原始数据）
        /// </summary>
        /// <typeparam name="P">主类型</typeparam>
        /// <typeparam name="C">子类型</typeparam>
        /// <param name="_list">父类记录集</param>
        /// <param name="_filterName">父类过滤属性名称</param>
        /// <param name="_filterValue">父类过滤属性值</param>
        /// <param name="_childListName">子类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_childFilterName">子类过滤属性名称</param>
        /// <param name="_childFilterValue">子类过滤属性值</param>
        /// <returns></returns>
        public static List<P> GetSourceList<P, C>(List<P> _list,
            string _filterName, string _filterValue,
            string _childListName, string _childFilterName, string _childFilterValue)
            where P : class
            where C : class
        {
            if (_list == null || string.IsNullOrEmpty(_list.ToString())) return new List<P>();

            List<P> _listData = GetChildList<P>(_list, _filterName, _filterValue);
            foreach (var _p in _listData)
            {
                List<C> _childs = GetProperty(_p, _childListName) as List<C>;
                if (_childs == null) continue;

                _childs = GetChildList<C>(_childs, _childFilterName, _childFilterValue);

                SetProperty(_p, _childListName, _childs);
            }
            return _listData;
        }
        /// <summary>
        /// 获取子属性列表 (子属性只允许为1级)
        /// </summary>
        /// <typeparam name="P">主类</typeparam>
        /// <typeparam name="C">子类属性</typeparam>
        /// <param name="_list">主类对象</param>
        /// <param name="_childName">子属性名称</param>
        /// <returns>子属性对象</returns>
        public static List<C> GetChildList<P, C>(List<P> _list, string _childName)
            where P : class
            where C : class
        {
            // Gathers every parent's child value without filtering.
            return GetChildList<P, C>(_list, _childName, null, null);
        }

        /// <summary>
        /// 获取子属性列表
        /// </summary>
        /// <typeparam name="T">类</typeparam>
        /// <param name="_list">列表对象</param>
        /// <param name="_filterName">过滤字段</param>
        /// <param name="_filterValue">过滤值</param>
        /// <returns>类的列表</returns>
        public static List<T> GetChildList<T>(List<T> _list, string _filterName, string _filterValue)
        {
            if (_list == null || string.IsNullOrEmpty(_list.ToString())) return new List<T>();

            if (string.IsNullOrEmpty(_filterName)) return _list;

            List<T> _listData = new List<T>();
            if (_filterValue == null) _filterValue = "";

            foreach (var _s in _list)
            {
                object _val = GetComplexProperty(_s, _filterName);
                if (_val == null) _val = "";
                if (_val.ToString() == _filterValue)
                {
                    _listData.Add(_s);
                }
            }
            return _listData;

        }

        /// <summary>
        /// 获取子属性列表
        /// </summary>
        /// <typeparam name="P">主类</typeparam>
        /// <typeparam name="C">子类属性</typeparam>
        /// <param name="_list">主类对象</param>
        /// <param name="_childName">子属性名称</param>
        /// <param name="_childFilterName">子属性过滤字段</param>
        /// <param name="_childFilterValue">子属性过滤值</param>
        /// <returns>子属性对象</returns>
        public static List<C> GetChildList<P, C>(List<P> _list, string _childName, string _childFilterName, string _childFilterValue)
            where P : class
            where C : class
        {
            if (_list == null || string.IsNullOrEmpty(_list.ToString())) return new List<C>();

            List<C> _listData = new List<C>();

            foreach (var _p in _list)
            {
                object _val = GetComplexProperty(_p, _childName);

                if (_val is List<C>)
                {
                    List<C> _valData = GetChildList<C>(_val as List<C>, _childFilterName, _childFilterValue);
                    if (_valData == null)
                    {
                        continue;
                    }

                    foreach (var _v in _valData)
                    {
                        _listData.Add(_v);
                    }
                }
                else if (_val != null)
                {
                    _listData.Add(_val as C);
                }

            }
            return _listData;
        }

        /// <summary>
        /// 获取子类记录集
        /// </summary>
        /// <typeparam name="T">子类类型</typeparam>
        /// <param name="_data">主类对象</param>
        /// <param name="_childListName">子类属性对象列表属性名称</param>
        /// <param name="_comparePropertyName">子类属性对象属性比较，如根据作者名称查询某一子类对象 as.AuthorName</param>
        /// <param name="_compareValue">子类属性对象属性比较值</param>
        /// <returns></returns>
        public static T GetChildList<T>(object _data, string _childListName, string _comparePropertyName, string _compareValue, bool _isCreateWhenEmpty = true)
            where T : class, new()
        {
            object _o = Entity.GetProperty(_data, _childListName);
            if (_o == null)
            {
                _o = new List<T>();
                Entity.SetProperty(_data, _childListName, _o);
            }

            List<T> _list = _o as List<T>;

            T _t = null;

            foreach (var _s in _list)
            {
                object _val = GetProperty(_s, _comparePropertyName);
                if (_val != null && _val.ToString() == _compareValue.ToString())
                {
                    _t = _s;
                    break;
                }
            }

            if (_t == null && _isCreateWhenEmpty)
            {
                _t = Activator.CreateInstance<T>();
                // SetProperty converts the text, so "5" becomes 5 on an Int32 member and a later
                // lookup by "5" finds this item.
                Entity.SetProperty(_t, _comparePropertyName, _compareValue);
                _list.Add(_t);
            }

            return _t;
        }

        /// <summary>
        /// 获取孙属性列表
        /// </summary>
        /// <typeparam name="P">父类</typeparam>
        /// <typeparam name="C">子类属性</typeparam>
        /// <typeparam name="N">孙类属性</typeparam>
        /// <param name="_list">父类列表</param>
        /// <param name="_childListName">子类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_childFilterName">子类过滤属性名称</param>
        /// <param name="_childFilterValue">子类过滤属性值</param>
        /// <param name="_nestListName">孙类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_nestFilterName">孙类过滤属性名称</param>
        /// <param name="_nestFilterValue">孙类过滤属性值</param>
        /// <returns></returns>
        public static List<C> GetChildList<P, C, N>(List<P> _list,
            string _childListName, string _childFilterName, string _childFilterValue,
            string _nestListName, string _nestFilterName, string _nestFilterValue)
            where P : class
            where C : class
            where N : class
        {
            if (_list == null || string.IsNullOrEmpty(_list.ToString())) return new List<C>();

            List<C> _list2 = GetChildList<P, C>(_list, _childListName, _childFilterName, _childFilterValue);

            _list2 = Serial.Copy(_list2) as List<C>;
            foreach (var _t in _list2)
            {
                List<N> _nests = GetProperty(_t, _nestListName) as List<N>;
                if (_nests == null) continue;
                List<N> _nests2 = GetChildList<N>(_nests, _nestFilterName, _nestFilterValue);

                SetProperty(_t, _nestListName, _nests2);
            }

            return _list2;
        }

        /// <summary>
        /// 复制属性列表中的所有孙子记录集到一个孙类属性列表中  
        /// </summary>
        /// <typeparam name="P">主类</typeparam>
        /// <typeparam name="C">子类属性</typeparam>
        /// <typeparam name="N">孙类属性</typeparam>
        /// <param name="_list">主类列表</param>
        /// <param name="_childListName">子类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_nestListName">孙类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <returns></returns>
        public static List<N> CopyNestChildList<P, C, N>(List<P> _list, string _childListName,
            string _nestListName)
            where P : class
            where C : class
            where N : class
        {
            // Copy variant without filters: passing true sends the children through Serial.Copy
            // before their nest items are gathered.
            return GetNestChildList<P, C, N>(_list, _childListName, null, null, _nestListName, null, null, true);
        }

        /// <summary>
        /// 复制属性列表中指定条件下的孙子记录集到一个孙类属性列表中  
        /// </summary>
        /// <typeparam name="P">主类</typeparam>
        /// <typeparam name="C">子类属性</typeparam>
        /// <typeparam name="N">孙类属性</typeparam>
        /// <param name="_list">主类列表</param>
        /// <param name="_childListName">子类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_childFilterName">子类过滤属性名称</param>
        /// <param name="_childFilterValue">子类过滤属性值</param>
        /// <param name="_nestListName">孙类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_nestFilterName">孙类过滤属性名称</param>
        /// <param name="_nestFilterValue">孙类过滤属性值</param>
        /// <returns></returns>
        public static List<N> CopyNestChildList<P, C, N>(List<P> _list,
            string _childListName, string _childFilterName, string _childFilterValue,
            string _nestListName, string _nestFilterName, string _nestFilterValue)
            where P : class
            where C : class
            where N : class
        {
            // Copy variant with filters; passes true so the children go through Serial.Copy first.
            return GetNestChildList<P, C, N>(_list, _childListName, _childFilterName, _childFilterValue, _nestListName,
                _nestFilterName, _nestFilterValue, true);
        }

        /// <summary>
        /// 获取孙子记录集到一个孙类属性列表中  
        /// </summary>
        /// <typeparam name="P">主类</typeparam>
        /// <typeparam name="C">子类属性</typeparam>
        /// <typeparam name="N">孙类属性</typeparam>
        /// <param name="_list">主类列表</param>
        /// <param name="_childListName">子类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_nestListName">孙类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <returns></returns>
        public static List<N> GetNestChildList<P, C, N>(List<P> _list, string _childListName,
            string _nestListName)
            where P : class
            where C : class
            where N : class
        {
            // Gathers all nest items of all children, with no filters and no copying.
            return GetNestChildList<P, C, N>(_list, _childListName, null, null, _nestListName, null, null, false);
        }

        /// <summary>
        /// 获取指定条件下的孙子记录集到一个孙类属性列表中  
        /// </summary>
        /// <typeparam name="P">主类</typeparam>
        /// <typeparam name="C">子类属性</typeparam>
        /// <typeparam name="N">孙类属性</typeparam>
        /// <param name="_list">主类列表</param>
        /// <param name="_childListName">子类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_childFilterName">子类过滤属性名称</param>
        /// <param name="_childFilterValue">子类过滤属性值</param>
        /// <param name="_nestListName">孙类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_nestFilterName">孙类过滤属性名称</param>
        /// <param name="_nestFilterValue">孙类过滤属性值</param>
        /// <returns></returns>
        public static List<N> GetNestChildList<P, C, N>(List<P> _list,
            string _childListName, string _childFilterName, string _childFilterValue,
            string _nestListName, string _nestFilterName, string _nestFilterValue)
           where P : class
           where C : class
           where N : class
        {
            // Passing the eighth argument explicitly binds to the overload that takes _isCopy. A
            // call with seven arguments binds here rather than there, because C# prefers the
            // candidate that needs no default parameter value.
            return GetNestChildList<P, C, N>(_list, _childListName, _childFilterName, _childFilterValue, _nestListName,
                _nestFilterName, _nestFilterValue, false);
        }

        /// <summary>
        /// 根据指定过滤条件获取列表内的指定语义对象（）
        /// </summary>
        /// <typeparam name="T">泛型类型</typeparam>
        /// <param name="_list">泛型列表</param>
        /// <returns>泛型对象或null</returns>
        public static T GetChildObject<T>(List<T> _list, string _filterName, string _filterValue) where T : class
        {
            // Returns the first item that passes the filter, or null. The whole list is filtered
            // before the first item is taken, and an empty filter name returns the first item of
            // the list.
            List<T> _listData = GetChildList<T>(_list, _filterName, _filterValue);
            if (_listData.Count == 0) return null;

            return _listData[0];
        }

        /// <summary>
        /// 根据指定过滤条件获取列表内的指定语义对象（）
        /// </summary>
        /// <typeparam name="T">泛型类型</typeparam>
        /// <typeparam name="R">返回类型</typeparam>
        /// <param name="_list">泛型列表</param>
        /// <returns>泛型对象或null</returns>
        public static R GetChildObject<R, T>(List<T> _list, string _filterName, string _filterValue)
            where R : class
            where T : class
        {
            // Same as GetChildObject<T>, with the result cast to R by as, so an item that is not
            // an R gives null.
            List<T> _listData = GetChildList<T>(_list, _filterName, _filterValue);
            if (_listData.Count == 0) return null;

            return _listData[0] as R;
        }

        /// <summary>
        /// 根据指定过滤条件获取列表内的指定语义对象（）
        /// </summary>
        /// <typeparam name="T">泛型类型</typeparam>
        /// <param name="_list">泛型列表泛型列表</param>
        /// <returns>泛型对象或null</returns>
        public static int GetChildIndex<T>(List<T> _list, string _filterName, string _filterValue) where T : class
        {
            // Returns the index of the first item whose filter member reads as _filterValue, or
            // -1. Values are read with GetValue<string>, so a null member equals "" but never
            // matches a null _filterValue. Unlike GetChildList, bracket filter names are not
            // resolved here.
            if (_list == null) return -1;

            for (var n = 0; n < _list.Count; n++)
            {
                string _val = GetValue<string>(_list[n], _filterName);
                if (_val.Equals(_filterValue)) return n;
            }

            return -1;
        }

        /// <summary>
        /// 比较两个对象是否存在差异	
        /// </summary>
        /// <param name="_initData">初始化对象</param>
        /// <param name="_srcData">源对象</param>
        /// <param name="_exFields">比较过滤字段</param>
        /// <returns>true-无差异；false-有差异</returns>
        public static bool CompareObjectValue(object _initData, object _srcData, string _exFields = null)
        {
            // Returns true when no difference is found, the inverse of GetObjectModifyStatus.
            // Properties whose names occur in _exFields are skipped. When either object is null,
            // no difference is reported and the result is true.
            return !GetObjectModifyStatus(_initData, _srcData, _exFields);
        }

        /// <summary>
        /// 比较两个列表是否存在差异	
        /// </summary>
        /// <param name="_initData">初始化对象</param>
        /// <param name="_srcData">源对象</param>
        /// <param name="_exFields">比较过滤字段</param>
        /// <returns>true-无差异；false-有差异</returns>
        public static bool CompareListValue(object _initData, object _srcData, string _exFields = null)
        {
            // Compares two sequences item by item in order with CompareObjectValue. Both null give
            // true, one null gives false, and different counts give false. Order matters, so the
            // same items in another order count as different unless their values happen to match
            // at every position.
            if (_initData == null || _srcData == null)
            {
                if (_initData == null && _srcData == null) return true;
                if (_initData != null || _srcData != null) return false;
            }

            List<object> _listInit = ConvertObjectToList<object>(_initData);
            List<object> _listNew = ConvertObjectToList<object>(_srcData);
            if (_listInit.Count != _listNew.Count) return false;

            for (int m = 0; m < _listInit.Count; m++)
            {
                if (!CompareObjectValue(_listInit[m], _listNew[m], _exFields)) return false;
            }

            return true;
        }

        /// <summary>
        /// 比较两个对象是否存在差异(指定字段)
        /// </summary>
        /// <param name="_initData">初始化对象</param>
        /// <param name="_srcData">源对象</param>
        /// <param name="_fields">比较指定字段</param>
        /// <returns>true-无差异；false-有差异</returns>
        public static bool CompareObjectValueByFields(object _initData, object _srcData, string _fields = null)
        {
            // Include-list form: only properties whose names occur in _fields are compared, so a
            // null or empty _fields compares nothing and returns true.
            return !GetObjectModifyStatus(_initData, _srcData, _fields, false);
        }

        /// <summary>
        /// 比较两个列表是否存在差异(<指定字段)	
        /// </summary>
        /// <param name="_initData">初始化对象</param>
        /// <param name="_srcData">源对象</param>
        /// <param name="_fields">比较指定字段</param>
        /// <returns>true-无差异；false-有差异</returns>
        public static bool CompareListValueByFields(object _initData, object _srcData, string _fields = null)
        {
            // Same as CompareListValue, but each pair is compared with CompareObjectValueByFields.
            if (_initData == null || _srcData == null)
            {
                if (_initData == null && _srcData == null) return true;
                if (_initData != null || _srcData != null) return false;
            }

            List<object> _listInit = ConvertObjectToList<object>(_initData);
            List<object> _listNew = ConvertObjectToList<object>(_srcData);
            if (_listInit.Count != _listNew.Count) return false;

            for (int m = 0; m < _listInit.Count; m++)
            {
                if (!CompareObjectValueByFields(_listInit[m], _listNew[m], _fields)) return false;
            }

            return true;
        }

        /// <summary>
        /// 创建简化的列表集合
        /// </summary>
        /// <param name="_source">数据源</param>
        /// <param name="_textPropertyName">文本属性名称</param>
        /// <param name="_valuePropertyName">值属性名称</param>
        /// <returns></returns>
        public static SummaryEntityData CreateListSummaryEntity(object _source, string _textPropertyName, string _valuePropertyName)
        {
            // Builds the summary without any prefix or tail formatting.
            return CreateListSummaryEntity(_source, _textPropertyName, _valuePropertyName, null, null, null, null);
        }

        public static SummaryEntityData CreateListSummaryEntity(object _source, string _textPropertyName, string _valuePropertyName,
            string _prefixFormat, string _prefixProperyName, string _tailFormat, string _tailPropertyName)
        {
            // The branch depends on the exact type name, so a class derived from DataTable is sent
            // to the list branch.
            bool _isDataTable = _source.GetType().Name == "DataTable" ? true : false;

            StringBuilder _sbText = new StringBuilder();
            StringBuilder _sbValue = new StringBuilder();

            if (_isDataTable)
            {
                var _dtSource = _source as DataTable;
                foreach (DataRow _dr in _dtSource.Rows)
                {
                    string _sVal = _dr[_textPropertyName].ToString();
                    string _sId = _dr[_valuePropertyName].ToString();

                    string _sPre = (!string.IsNullOrEmpty(_prefixProperyName) && _dtSource.Columns.Contains(_prefixProperyName)) ? _dr[_prefixProperyName].ToString() : "";
                    // The format is applied even when no prefix was read, so "[{0}]" still adds
                    // "[]".
                    if (!string.IsNullOrEmpty(_prefixFormat)) _sPre = string.Format(_prefixFormat, _sPre);
                    string _sTail = (!string.IsNullOrEmpty(_tailPropertyName) && _dtSource.Columns.Contains(_tailPropertyName)) ? _dr[_tailPropertyName].ToString() : "";
                    if (!string.IsNullOrEmpty(_tailFormat)) _sTail = string.Format(_tailFormat, _sTail);

                    if (!string.IsNullOrEmpty(_sVal)) _sbText.Append("," + _sPre + _sVal.ToString() + _sTail);
                    // In the DataTable branch the value is written bare, while the list branch
                    // below also puts the prefix and tail around values.
                    if (!string.IsNullOrEmpty(_sId)) _sbValue.Append("," + _sId.ToString());
                }
            }
            else
            {
                List<object> _list = ConvertObjectToList<object>(_source);
                foreach (var _s in _list)
                {
                    object _val = GetProperty(_s, _textPropertyName);
                    object _id = GetProperty(_s, _valuePropertyName);

                    // GetProperty<string> gives "" for a missing or null member, so the format
                    // still runs with an empty argument.
                    string _sPre = !string.IsNullOrEmpty(_prefixProperyName) ? GetProperty<string>(_s, _prefixProperyName) : "";
                    if (!string.IsNullOrEmpty(_prefixFormat)) _sPre = string.Format(_prefixFormat, _sPre);
                    string _sTail = !string.IsNullOrEmpty(_tailPropertyName) ? GetProperty<string>(_s, _tailPropertyName) : "";
                    if (!string.IsNullOrEmpty(_tailFormat)) _sTail = string.Format(_tailFormat, _sTail);

                    if (_val != null && !string.IsNullOrEmpty(_val.ToString())) _sbText.Append("," + _sPre + _val.ToString() + _sTail);
                    if (_id != null && !string.IsNullOrEmpty(_id.ToString())) _sbValue.Append("," + _sPre + _id.ToString() + _sTail);
                }
            }

            string _text = _sbText.ToString();
            if (!string.IsNullOrEmpty(_text)) _text = _text.Substring(1);

            string _value = _sbValue.ToString();
            if (!string.IsNullOrEmpty(_value)) _value = _value.Substring(1);

            SummaryEntityData _data = new SummaryEntityData() { Text = _text, Value = _value, Source = _source };
            return _data;
        }

        /// <summary>
        /// 将子记录集合并为一个列表，避免列表嵌套
        /// </summary>
        /// <typeparam name="P"></typeparam>
        /// <typeparam name="C"></typeparam>
        /// <param name="_list"></param>
        /// <param name="_childListName"></param>
        /// <returns></returns>
        public static List<C> MergeChildList<P, C>(List<P> _list, string _childListName)
            where P : class
            where C : class
        {
            // Flattens the named member of every parent into one new list. A List<C> contributes
            // all its items, and any other value, including null, adds one entry after an as-cast
            // to C, which is null when the value is not a C. A null _list gives an empty list.
            List<C> _listData = new List<C>();
            if (_list != null)
            {
                foreach (var _o in _list)
                {
                    object _p = GetComplexProperty(_o, _childListName);
                    List<C> _list2 = _p as List<C>;
                    if (_list2 != null)
                    {
                        foreach (C _c in _list2)
                        {
                            _listData.Add(_c);
                        }
                    }
                    else
                    {
                        _listData.Add(_p as C);
                    }
                }
            }
            return _listData;
        }

        /// <summary>
        /// 将子记录集合并到父类对象的子属性列表中
        /// </summary>
        /// <typeparam name="P"></typeparam>
        /// <typeparam name="C"></typeparam>
        /// <param name="_data"></param>
        /// <param name="_list"></param>
        /// <param name="_childListName"></param>
        /// <returns></returns>
        public static List<C> MergeChildList<P, C>(P _data, List<P> _list, string _childListName)
            where P : class
            where C : class
        {
            // Appends the flattened child members of _list to _data's own child list and returns
            // that list, so _data changes in place when it already has a List<C> there. When _data
            // is null or has no such list, a new list is returned and is not stored on _data.
            List<C> _listData = null;
            if (_data != null)
            {
                _listData = GetComplexProperty(_data, _childListName) as List<C>;

            }
            if (_listData == null) _listData = new List<C>();

            if (_list != null)
            {
                foreach (var _o in _list)
                {
                    object _p = GetComplexProperty(_o, _childListName);

                    List<C> _list2 = _p as List<C>;
                    if (_list2 != null)
                    {
                        foreach (C _c in _list2)
                        {
                            _listData.Add(_c);
                        }
                    }
                    else
                    {
                        _listData.Add(_p as C);
                    }
                }
            }
            return _listData;
        }

        /// <summary>
        /// 获取结构集记录笔数（列表集合的子集记录笔数）
        /// </summary>
        /// <param name="_list">DataTable 或泛型类型集合</param>
        /// <returns></returns>
        public static int GetListCount(object _list)
        {
            // Counts DataTable rows directly. Other sources are enumerated into a temporary list,
            // so they must enumerate as IEnumerable<object>.
            if (_list == null) return 0;
            if (_list.GetType().Name == "DataTable")
            {
                return (_list as DataTable).Rows.Count;
            }
            List<object> _listData = ConvertObjectToList<object>(_list);
            if (_listData != null) return _listData.Count;
            return 0;
        }

        /// <summary>
        /// 获取结构集记录笔数（列表集合的子集记录笔数）
        /// </summary>
        /// <typeparam name="P">父类列表泛型类型</typeparam>
        /// <typeparam name="C">子类列表泛型类型</typeparam>
        /// <param name="_list">父类列表</param>
        /// <param name="_propertyName">子类列表属性名称</param>
        /// <returns>子类列表的记录数</returns>
        public static int GetChildCount<P, C>(List<P> _list, string _propertyName)
            where P : class
            where C : class
        {
            // Totals the child counts: a List<C> adds its Count, any other non-null value adds
            // one, and a null member adds nothing. Example: members holding a list of 3 items, one
            // single object and null give 4.
            int _count = 0;
            foreach (var _p in _list)
            {
                object _o = GetProperty(_p, _propertyName);
                if (_o == null) continue;

                List<C> _list2 = _o as List<C>;
                if (_list2 != null)
                {
                    _count += _list2.Count;
                }
                else
                {
                    _count++;
                }
            }
            return _count;
        }

        /// <summary>
        /// 从字典集合中获取指定的字典数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_dic"></param>
        /// <param name="_key"></param>
        /// <returns></returns>
        public static T GetDictionaryData<T>(object _dic, string _key)
            where T : class
        {
            // Looks up _key in a dictionary keyed by string or by Int32. For Int32 keys the key
            // text is parsed with int.Parse, so non-numeric text throws. Any other dictionary
            // type, an empty key or a missing key gives null.
            if (_dic is Dictionary<string, T>)
            {
                Dictionary<string, T> _dicData = _dic as Dictionary<string, T>;
                if (_dicData == null) return null;

                if (!string.IsNullOrEmpty(_key) && _dicData.ContainsKey(_key))
                {
                    return _dicData[_key];
                }
            }
            else if (_dic is Dictionary<int, T>)
            {
                Dictionary<int, T> _dicData = _dic as Dictionary<int, T>;
                if (_dicData == null) return null;

                if (!string.IsNullOrEmpty(_key) && _dicData.ContainsKey(int.Parse(_key)))
                {
                    return _dicData[int.Parse(_key)];
                }
            }

            return null;
        }

        /// <summary>
        /// 从字典集合中获取指定的字典数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_dic"></param>
        /// <param name="_key"></param>
        /// <returns></returns>
        public static T GetDictionaryData<T>(object _dic, int _key)
            where T : class
        {
            // The integer key is turned into text and, for an Int32-keyed dictionary, parsed back.
            return GetDictionaryData<T>(_dic, _key.ToString());
        }

        #region private methods
        /// <summary>
        /// 检查属性是否支持包含条件过滤器
        /// </summary>
        /// <param name="_propertyName"></param>
        /// <returns></returns>
        public static bool IsIncludeListChildItemFilter(string _propertyName)
        {
            // True only when '[', ']', '.' and '=' each first occur after position zero.
            // "Items[Code=A].Price" passes, "[Code=A].Price" fails because '[' is at position
            // zero, and "Items[Code=A]" fails for lack of a dot. The order of the characters
            // relative to each other is not checked.
            if (_propertyName.IndexOf("[") > 0 && _propertyName.IndexOf("]") > 0 && _propertyName.IndexOf(".") > 0
                && _propertyName.IndexOf("=") > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the smallest value of the member parsed as long. Items with a null or empty
        /// value are skipped, and when none remain, the starting value is returned unchanged. Text
        /// that is not an integer makes long.Parse throw. It is declared as an instance member, so
        /// it is called on an Entity instance.
        /// </summary>
        public long GetMinValue<T>(List<T> _list, string _propertyName) where T : class
        {
            long _min = 999999999999999999;
            foreach (var _l in _list)
            {
                string _val = GetValue<string>(_l, _propertyName);
                if (!string.IsNullOrEmpty(_val) && long.Parse(_val) < _min)
                {
                    _min = long.Parse(_val);
                }
            }
            return _min;
        }

        public static T GetObjectFromPath<T>(List<T> _list, string _pathIds, string _primaryPropertyName,
            string _comparePropertyName, string _compareValue, string _emptyValue) where T : class
        {
            Dictionary<string, T> _dic = new Dictionary<string, T>();
            foreach (var _l in _list)
            {
                string _val = GetValue<string>(_l, _primaryPropertyName);
                // Dictionary.Add throws when two items share the same primary text, so primary
                // values must be unique.
                _dic.Add(_val, _l);
            }

            if (_compareValue == null) _compareValue = "";

            List<T> _listCategory = new List<T>();
            string[] _asIdPath = _pathIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var _s in _asIdPath)
            {
                if (_dic.ContainsKey(_s))
                {
                    string _v = GetValue<string>(_dic[_s], _comparePropertyName);
                    switch (_compareValue)
                    {
                        case "NotNull":
                            if (!string.IsNullOrEmpty(_v) && _v != _emptyValue)
                            {
                                return _dic[_s];
                            }
                            break;
                        default:
                            if (_s.ToString() == _compareValue.ToString())
                            {
                                return _dic[_s];
                            }
                            break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 根据 List 索引上移或下移一个项
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="_list">列表对象</param>
        /// <param name="_idx">索引</param>
        /// <param name="_action">动作（up-上移；down-下移）</param>
        /// <returns>，该项在列表中的新的索引</returns>
        public static int MoveListItem<T>(List<T> _list, int _idx, string _action) where T : class
        {
            if ((_idx == 0 && _action == "up") || (_idx == _list.Count - 1 && _action == "down")) return -1;
            T _t = _list[_idx];
            _list.RemoveAt(_idx);

            int _toIdx = 0;
            if (_action == "up")
            {
                _toIdx = _idx - 1;
                _list.Insert(_idx - 1, _t);
            }
            else
            {
                _toIdx = _idx + 1;
                _list.Insert(_idx + 1, _t);
            }

            return _toIdx;
        }

        /// <summary>
        /// 重置列表中推定
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_srcList"></param>
        /// <param name="_action"></param>
        /// <param name="_ix"></param>
        /// <param name="_newData"></param>
        /// <param name="_initList"></param>
        public static void ResetListItem<T>(List<T> _srcList, string _action, int _ix, T _newData, List<T> _initList = null)
            where T : class
        {

            _srcList.RemoveAt(_ix);
            if (_action == "replace" || _action == "update") _srcList.Insert(_ix, _newData);
            if (_initList != null && _initList.Count == _srcList.Count)
            {
                T _dataBackup = Serial.Copy(_newData) as T;
                _initList.RemoveAt(_ix);
                if (_action == "replace" || _action == "update") _initList.Insert(_ix, _dataBackup);

            }
        }

        public static object ClearListItems(object _list)
        {
            Assemble.Call(_list, "Clear");
            return _list;
        }

        public static object ClearListItems(object _obj, string _listName)
        {
            object _list = GetComplexProperty(_obj, _listName);
            ClearListItems(_list);
            return _list;
        }

        //重置源列表集合项（支持集合异数据结构类型的，依照原始集合的结构重置新集合）
        //该方向主要处理List<T> 中T的数据结构发生了变化后，将新记录重置回旧有的记录的结构
        public static void ResetListItems(object _srcList, object _fromList)
        {
            IEnumerable _list = _fromList as IEnumerable;
            foreach (var _ss in _list)
            {
                Assemble.Call(_srcList, "Add", _ss);
            }
        }

        static bool GetObjectModifyStatus(object _initData, object _srcData, string _fields,
            bool _isExFields = true)
        {
            if (_initData == null || _srcData == null) return false;

            PropertyInfo[] _ps = _srcData.GetType().GetProperties();
            object _objInit = null;
            object _objNew = null;

            foreach (PropertyInfo _p in _ps)
            {
                if (_p.IsDefined(typeof(NotCompareAttribute), false))
                {
                    continue;
                }

                if (_isExFields && !string.IsNullOrEmpty(_fields) && _fields.IndexOf(_p.Name) >= 0) continue;
                if (!_isExFields && (string.IsNullOrEmpty(_fields) || _fields.IndexOf(_p.Name) < 0)) continue;

                _objInit = _p.GetValue(_initData, BindingFlags.Public | BindingFlags.GetProperty, null, null, null);
                _objNew = _p.GetValue(_srcData, BindingFlags.Public | BindingFlags.GetProperty, null, null, null);

                string _valName = _p.PropertyType.Name;
                string _valInit = "";
                string _valNew = "";
                // Value types and strings compare by their ToString text, with null read as "", so
                // null and "" count as equal, and a DateTime compares by its formatted text.
                if (_p.PropertyType.IsValueType || _valName == "String")
                {
                    if (_objInit != null) _valInit = _objInit.ToString();
                    if (_objNew != null) _valNew = _objNew.ToString();

                    // Decimal and Double are compared numerically, so "1.0" and "1.00" count as
                    // equal. A null value becomes "" here. A Double is parsed as a double, as its
                    // text may use exponent form, such as "1E-05".
                    if (_valName == "Decimal" || _valName == "Double")
                    {
                        if (_valName == "Double" ? double.Parse(_valInit) != double.Parse(_valNew) : decimal.Parse(_valInit) != decimal.Parse(_valNew)) return true;
                    }
                    else if (!_valInit.Equals(_valNew))
                    {

                        return true;
                    }
                }
                else if (_p.PropertyType.IsClass)
                {
                    // One side null and the other not counts as a change, while both null count as
                    // equal.
                    if (_objInit == null || _objNew == null)
                    {
                        if (_objInit != null || _objNew != null) return true;
                    }
                    else if (_p.PropertyType.IsGenericType && IsList(_srcData.GetType(), _p.Name))
                    {
                        List<object> _listInit = ConvertObjectToList<object>(_objInit);
                        List<object> _listNew = ConvertObjectToList<object>(_objNew);
                        if (_listInit.Count != _listNew.Count) return true;
                        for (int m = 0; m < _listNew.Count; m++)
                        {
                            bool _isModify = GetObjectModifyStatus(_listInit[m], _listNew[m], _fields, _isExFields);
                            if (_isModify) return true;
                        }
                    }
                    else
                    {
                        // Any other class-typed property is compared recursively by the same
                        // rules.
                        bool _isModify = GetObjectModifyStatus(_objInit, _objNew, _fields, _isExFields);
                        if (_isModify) return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 获取子属性集合中满足条件的属性值(
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_propertyName">谓词语法：主体类的属性名称.子类属性[过滤器"属性名称=属性值为"]</param>
        /// <returns></returns>
        static object GetChildListItemPropertyValue(object _data, string _propertyName)
        {
            int _iStartIdx = _propertyName.IndexOf("[");
            string _sPropName = _propertyName.Substring(0, _iStartIdx);
            SummaryExpressionInfo _sei = GetSummaryExpressionInfo(_propertyName);
            if (!_sei.IsValidate) return "";

            // Only the last segment is used, so for "[Code=A].Tax.Rate" the member read from the
            // matched item is Rate, not Tax.Rate.
            string _propertyName2 = _propertyName.Substring(_propertyName.LastIndexOf(".") + 1);

            object _o = _iStartIdx > 0 ? GetProperty(_data, _sPropName) : _data;
            if (_o == null) return "";
            List<object> _list = ConvertObjectToList<object>(_o);
            List<object> _list2 = GetChildList<object>(_list, _sei.FieldName, _sei.FieldValue);
            if (_list2.Count != 1) return null;

            object _val = _list2[0];
            return GetValue<object>(_val, _propertyName2);
        }

        /// <summary>
        /// 设置子属性集合中满足条件的属性值(
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_propertyName">谓词语法：主体类的属性名称.子类属性[过滤器"属性名称=属性值为"]</param>
        /// <param name="_value">值</param>
        static void SetChildListItemPropertyValue(object _data, string _propertyName, object _value)
        {
            int _iStartIdx = _propertyName.IndexOf("[");
            string _sPropName = _propertyName.Substring(0, _iStartIdx);
            SummaryExpressionInfo _sei = GetSummaryExpressionInfo(_propertyName);
            if (!_sei.IsValidate) return;

            string _propertyName2 = _propertyName.Substring(_propertyName.LastIndexOf(".") + 1);

            object _o = _iStartIdx > 0 ? GetProperty(_data, _sPropName) : _data;
            if (_o == null) return;
            List<object> _list = ConvertObjectToList<object>(_o);
            List<object> _list2 = GetChildList<object>(_list, _sei.FieldName, _sei.FieldValue);
            if (_list2.Count != 1) return;

            object _val = _list2[0];
            SetProperty(_val, _propertyName2, _value);
        }

        /// <summary>
        /// 获取孙子记录集到一个孙类属性列表中  
        /// </summary>
        /// <typeparam name="P">主类</typeparam>
        /// <typeparam name="C">子类属性</typeparam>
        /// <typeparam name="N">孙类属性</typeparam>
        /// <param name="_list">主类列表</param>
        /// <param name="_childListName">子类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_childFilterName">子类过滤属性名称</param>
        /// <param name="_childFilterValue">子类过滤属性值</param>
        /// <param name="_nestListName">孙类列表属性名称,若该属性值为字符串则表示是一个类属性</param>
        /// <param name="_nestFilterName">孙类过滤属性名称</param>
        /// <param name="_nestFilterValue">孙类过滤属性值</param>
        /// <returns></returns>
        public static List<N> GetNestChildList<P, C, N>(List<P> _list,
            string _childListName, string _childFilterName, string _childFilterValue,
            string _nestListName, string _nestFilterName, string _nestFilterValue,
            bool _isCopy = false)
            where P : class
            where C : class
            where N : class
        {
            List<N> _listData = new List<N>();
            List<C> _list2 = GetChildList<P, C>(_list, _childListName, _childFilterName, _childFilterValue);
            if (_isCopy) _list2 = Serial.Copy(_list2) as List<C>;
            // The as-cast after Serial.Copy gives null when the copy is not a List<C>, and an
            // empty list is returned in that case.
            if (_list2 == null) return _listData;

            foreach (var _t in _list2)
            {
                object _val = GetProperty(_t, _nestListName);
                if (_val is List<N>)
                {
                    List<N> _valData = _val as List<N>;
                    if (_valData == null)
                    {
                        continue;
                    }

                    List<N> _nests = GetChildList<N>(_valData, _nestFilterName, _nestFilterValue);

                    foreach (var _v in _nests)
                    {
                        _listData.Add(_v);
                    }
                }
                else if (_val != null)
                {
                    _listData.Add(_val as N);
                }
            }

            return _listData;
        }
        #endregion

        /// <summary>
        /// 获取属性表达式信息
        /// </summary>
        /// <param name="_propertyName"></param>
        /// <returns></returns>
        static SummaryExpressionInfo GetSummaryExpressionInfo(string _propertyName)
        {
            int _iStartIdx = _propertyName.IndexOf("[");
            int _iEndIdx = _propertyName.IndexOf("]");
            string _expression = "";
            if (_iStartIdx >= 0)
            {
                // A ']' must come after the '['; otherwise the computed length is negative and
                // Substring throws.
                _expression = _propertyName.Substring(_iStartIdx + 1, _iEndIdx - _iStartIdx - 1);
            }
            else
            {
                _expression = _propertyName;
            }

            string[] _as = _expression.Split(new char[] { '=' });
            SummaryExpressionInfo _sei = new SummaryExpressionInfo();
            if (_as.Length != 2)
            {
                _sei.IsValidate = false;
            }
            else
            {
                _sei.IsValidate = true;
                _sei.FieldName = _as[0];
                _sei.FieldValue = _as[1].Replace("'", "");
            }

            return _sei;
        }
    }
}
