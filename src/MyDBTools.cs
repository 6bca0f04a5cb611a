/*
 * Wraps ADO.NET access to SQL Server. Every DBSQLTool call goes through NewCmd, which opens a
 * connection when given null and writes it back through the ref argument; the caller then owns
 * that connection, and only GetDBTable(SQL, Params) closes the one it opens. Commands clear their
 * parameters after running so a ParameterCollection can be bound again. DBCreateTempDT stores a
 * query's rows in a global temp table on the given connection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using MyDBTools.DBBaseTool;

namespace MyDBTools
{
    /// <summary>
    /// SQL Server 存取工具，連線字串取自 Web.config
    /// </summary>
    public class DBSQLTool
    {
        /// <summary>開啟連線，用 Web.config 的最後一個連線字串(Name 都是 null)</summary>
        public static SqlConnection NewCn(string Name)
        {
            // Count - 1 selects the last entry of the merged collection, which also holds entries
            // inherited from machine-level configuration.
            SqlConnection Cn = new SqlConnection(ConfigurationManager.ConnectionStrings[ConfigurationManager.ConnectionStrings.Count - 1].ConnectionString);
            Cn.Open();
            return Cn;
        }

        /// <summary>第一列第一欄的值，沒有資料時為 DBNull</summary>
        public static object GetDBVal(string SQL, ref SqlConnection Cn)
        {
            SqlTransaction Tran = null;
            using (SqlCommand Cmd = NewCmd(SQL, null, ref Cn, Tran))
            {
                // ExecuteScalar gives null for no rows, turned into DBNull so callers check one
                // value.
                return Cmd.ExecuteScalar() ?? DBNull.Value;
            }
        }

        public static DataTable GetDBTable(string SQL)
        {
            return GetDBTable(SQL, (ParameterCollection)null);
        }

        /// <summary>查詢結果，用一個新連線，查完關閉</summary>
        public static DataTable GetDBTable(string SQL, ParameterCollection Params)
        {
            using (SqlConnection Cn = NewCn(null))
            {
                // A using variable is read-only and cannot be passed by ref, hence the copy.
                SqlConnection objCn = Cn;
                return GetDBTable(SQL, Params, ref objCn);
            }
        }

        public static DataTable GetDBTable(string SQL, ref SqlConnection Cn)
        {
            return GetDBTable(SQL, null, ref Cn);
        }

        public static DataTable GetDBTable(string SQL, ParameterCollection Params, ref SqlConnection Cn)
        {
            SqlTransaction Tran = null;
            return GetDBTable(SQL, Params, ref Cn, ref Tran);
        }

        /// <summary>查詢結果，Cn 為 null 時開啟新連線並傳回</summary>
        public static DataTable GetDBTable(string SQL, ParameterCollection Params, ref SqlConnection Cn, ref SqlTransaction Tran)
        {
            DataTable DT = new DataTable();
            using (SqlCommand Cmd = NewCmd(SQL, Params, ref Cn, Tran))
            using (SqlDataAdapter DA = new SqlDataAdapter(Cmd))
            {
                DA.Fill(DT);
                // A SqlParameter can belong to one command at a time; clearing lets the same
                // objects be added to the next command.
                Cmd.Parameters.Clear();
            }
            return DT;
        }

        /// <summary>執行不傳回資料的指令</summary>
        public static int ExecSQL(string SQL, ParameterCollection Params, ref SqlConnection Cn, SqlTransaction Tran)
        {
            using (SqlCommand Cmd = NewCmd(SQL, Params, ref Cn, Tran))
            {
                int intCount = Cmd.ExecuteNonQuery();
                Cmd.Parameters.Clear();
                return intCount;
            }
        }

        public static SqlParameter GetSqlParameter(string Name, object Value, SqlDbType DbType)
        {
            SqlParameter Par = new SqlParameter(Name, DbType);
            // A null Value would count as a missing parameter, while DBNull sends SQL NULL.
            Par.Value = Value ?? DBNull.Value;
            return Par;
        }

        private static SqlCommand NewCmd(string SQL, ParameterCollection Params, ref SqlConnection Cn, SqlTransaction Tran)
        {
            if (Cn == null)
            {
                // The new connection goes back to the caller through ref, and the caller must
                // close it.
                Cn = NewCn(null);
            }
            SqlCommand Cmd = new SqlCommand(SQL, Cn, Tran);
            if (Params != null)
            {
                Cmd.Parameters.AddRange(Params.ToArray());
            }
            return Cmd;
        }
    }

    /// <summary>
    /// 以查詢結果建立暫存資料表
    /// </summary>
    public class DBCreateTempDT
    {
        /// <summary>把查詢結果存入新的全域暫存資料表(##)，傳回其名稱；其他連線也讀得到，直到 Cn 關閉</summary>
        public static string GetSqlTempDTName(string SQL, string Option1, bool Option2, string Option3, ref ParameterCollection Params, ref SqlConnection Cn, ref SqlTransaction Tran)
        {
            // The ## prefix lets any connection read the table; it disappears once the creating
            // connection closes and no other session is using it.
            string strName = "##Tmp" + Guid.NewGuid().ToString("N");
            // SQL becomes the derived table DS, so it must be one query without Order By unless it
            // uses Top.
            DBSQLTool.ExecSQL("Select * Into " + strName + " From (" + SQL + ") DS", Params, ref Cn, Tran);
            return strName;
        }
    }
}

namespace MyDBTools.DBBaseTool
{
    /// <summary>
    /// SQL 參數集合
    /// </summary>
    public class ParameterCollection : List<SqlParameter>
    {
    }
}
