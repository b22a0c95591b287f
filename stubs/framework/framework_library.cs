// Stand-in for the maker's framework (framework_library): only the members the project calls,
// working against MariaDB through MySqlConnector. The table of a type is prefix + its name without the leading "o".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using framework_business;
using MySqlConnector;

namespace framework_library
{
    public static class xData
    {
        public static List<object> GetTypedByCriteriaSpecific(string keyField, Type type, string criteriaField, string criteriaValue, string orderBy, string prefix, bool useCache)
        {
            return ToObjects(type, GetDynamicByCriteriaSpecific(keyField, type, criteriaField, criteriaValue, orderBy, prefix, null, useCache));
        }

        public static DataTable GetDynamicByCriteriaSpecific(string keyField, Type type, string criteriaField, string criteriaValue, string orderBy, string prefix, string[] columns, bool useCache)
        {
            string sql = string.Format("SELECT * FROM {0}{1} WHERE {2} = @value{3}", prefix, type.Name.Substring(1), criteriaField, string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY " + orderBy);
            return Fill(sql, new MySqlParameter("@value", criteriaValue));
        }

        public static List<object> GetCustomCollection(string keyField, Type type, string sqlQuery, string orderBy, string prefix, bool useCache)
        {
            return ToObjects(type, Fill(sqlQuery));
        }

        public static void SaveTypedByProc(string keyField, Type type, object item, string procName, List<oDynamicParam> dynamicParams, string prefix, bool useCache)
        {
            using (MySqlConnection connection = Open())
            using (MySqlCommand command = new MySqlCommand(procName, connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                foreach (oDynamicParam p in dynamicParams)
                    command.Parameters.AddWithValue(p.paramName, p.paramValue);
                command.ExecuteNonQuery();
            }
        }

        public static object RunCustomQuery(string sqlQuery, bool useCache)
        {
            using (MySqlConnection connection = Open())
            using (MySqlCommand command = new MySqlCommand(sqlQuery, connection))
            {
                return command.ExecuteScalar();
            }
        }

        private static MySqlConnection Open()
        {
            MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["framework"].ConnectionString);
            connection.Open();
            return connection;
        }

        private static DataTable Fill(string sql, params MySqlParameter[] parameters)
        {
            using (MySqlConnection connection = Open())
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                DataTable dt = new DataTable();
                dt.Load(command.ExecuteReader());
                return dt;
            }
        }

        private static List<object> ToObjects(Type type, DataTable dt)
        {
            List<object> items = new List<object>();
            foreach (DataRow row in dt.Rows)
            {
                object item = Activator.CreateInstance(type);
                foreach (DataColumn column in dt.Columns)
                {
                    PropertyInfo property = type.GetProperty(column.ColumnName);
                    if (property != null && row[column] != DBNull.Value)
                        property.SetValue(item, Convert.ChangeType(row[column], property.PropertyType), null);
                }
                items.Add(item);
            }
            return items;
        }
    }

    public static class utils
    {
        public static int ToInt(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        public static bool TableIsValid(DataTable dt)
        {
            return dt != null && dt.Rows.Count > 0;
        }

        // One column per public property, in declaration order.
        public static DataTable ConvertToDataTable<T>(List<T> list)
        {
            DataTable dt = new DataTable();
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (PropertyInfo p in properties)
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            foreach (T item in list)
                dt.Rows.Add(properties.Select(p => p.GetValue(item, null) ?? DBNull.Value).ToArray());
            return dt;
        }

        public static List<oDynamicParam> ToDynamicParamList(List<PropertyInfo> properties, object item, string keyField)
        {
            return properties.Where(p => p.Name != keyField)
                .Select(p => new oDynamicParam { paramName = p.Name, paramValue = p.GetValue(item, null) }).ToList();
        }
    }

    public static class exception
    {
        // Writes the error to standard error, which the start script sends to the server's log.
        public static void HandleException(string source, string method, Exception ex, object user, bool notify)
        {
            Console.Error.WriteLine("{0:u} {1}{2} (user {3}): {4}", DateTime.Now, source, method, user, ex);
        }
    }
}
