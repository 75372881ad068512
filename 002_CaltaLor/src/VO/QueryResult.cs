/*
 * Generic data contract for a query result: Total is read from the "total" key and the typed
 * records from the "rows" key. The two are separate keys, so Total need not equal Rows.Length.
 */
using System.Runtime.Serialization;

namespace CaltaLor.VO
{
    /// <summary>
    /// 查询结果类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DataContract]
    class QueryResult<T>
    {
        private int total;
        private T[] rows;

        /// <summary>
        /// 符合条件总记录数
        /// </summary>
        [DataMember(Name = "total")]
        public int Total
        {
            get { return total; }
            set { total = value; }
        }

        /// <summary>
        /// 获取记录
        /// </summary>
        [DataMember(Name = "rows")]
        public T[] Rows
        {
            // Stays null when the "rows" key is absent.
            get { return rows; }
            set { rows = value; }
        }

    }
}
