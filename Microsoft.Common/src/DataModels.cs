/*
 * Plain data carriers filled by the database helpers. SQLData holds a query's table, data set and
 * first cell, or an execution's affected-row count. The other types carry paging results, tree
 * nodes, text/value summaries, filter expressions and split change lists, along with a comparison
 * delegate and a marker attribute.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Microsoft.Common
{
    /// <summary>
    /// 数据库操作结果：查询的表、数据集与首值（执行时为影响行数）
    /// </summary>
    public class SQLData
    {
        /// <summary>
        /// 查询结果表（多表查询时为第一个表）
        /// </summary>
        public DataTable Table { get; set; }
        /// <summary>
        /// 第一行第一列的值，无行时为 null；执行语句时为影响的行数
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// 多表查询的数据集
        /// </summary>
        public DataSet DataSet { get; set; }
    }

    /// <summary>
    /// 分页查询结果
    /// </summary>
    public class PaginationData
    {
        public DataTable Table { get; set; }
        /// <summary>
        /// 页索引（从0开始）
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// 总记录数，未统计时为 -999
        /// </summary>
        public int RecNum { get; set; }
    }

    /// <summary>
    /// 树行数据对象
    /// </summary>
    public class TreeRowData
    {
        /// <summary>
        /// This is the object ComEntityBase.InsertTreeRow returns after reading back an inserted
        /// row. Idx is its only numeric field.
        /// </summary>
        public string Type { get; set; }
        public string Id { get; set; }
        public string Text { get; set; }
        public string ParentId { get; set; }
        public string Tip { get; set; }
        public int Idx { get; set; }
        public string IsFolder { get; set; }
        public string Checked { get; set; }
        public string IconExpanded { get; set; }
        public string IconCollapsed { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// 数据源对象
        /// </summary>
        public object Source { get; set; }
    }

    /// <summary>
    /// 简化的列表集合：文本串、值串与数据源
    /// </summary>
    public class SummaryEntityData
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public object Source { get; set; }
    }

    /// <summary>
    /// 属性过滤表达式信息，如 [optionName=E]
    /// </summary>
    public class SummaryExpressionInfo
    {
        /// <summary>
        /// 表达式是否有效
        /// </summary>
        public bool IsValidate { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
    }

    /// <summary>
    /// 修改集合拆分结果（新增、修改、删除）
    /// </summary>
    public class ModifySplitResult<T>
    {
        /// <summary>
        /// The three lists are created with the object and exposed only through getters, so they
        /// are never null. Callers add to them rather than replace them.
        /// </summary>
        private List<T> m_newList = new List<T>();
        private List<T> m_updateList = new List<T>();
        private List<T> m_deleteList = new List<T>();

        public List<T> NewList { get { return m_newList; } }
        public List<T> UpdateList { get { return m_updateList; } }
        public List<T> DeleteList { get { return m_deleteList; } }
    }

    /// <summary>
    /// 委托定义
    /// </summary>
    public class Delegates
    {
        /// <summary>
        /// 比较两个数据对象，存在差异时返回 true
        /// </summary>
        public delegate bool EntityCompareDelegate<T>(T _initData, T _srcData, string _exFields);
    }

    /// <summary>
    /// 标记比较对象时不参与比较的属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotCompareAttribute : Attribute
    {
    }
}
