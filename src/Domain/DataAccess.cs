using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Npgsql;

namespace Cylaza.Mediware.CAS.Domain
{
    /// <summary>
    /// Runs the BLL classes' SQL on the PostgreSQL database of the LabDB connection string. The
    /// values are bound in order to the parameters @p0, @p1, ...
    /// </summary>
    internal static class DataAccess
    {
        private static NpgsqlConnection OpenConnection()
        {
            NpgsqlConnection objCon = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["LabDB"].ConnectionString);
            objCon.Open();
            return objCon;
        }

        private static void AddParameters(NpgsqlCommand objCmd, object[] arrValues)
        {
            objCmd.Parameters.Clear();
            for (int i = 0; i < arrValues.Length; i++)
            {
                objCmd.Parameters.AddWithValue("p" + i, arrValues[i] ?? System.DBNull.Value);
            }
        }

        public static DataTable GetDataTable(string sSql, params object[] arrValues)
        {
            using (NpgsqlConnection objCon = OpenConnection())
            using (NpgsqlCommand objCmd = new NpgsqlCommand(sSql, objCon))
            {
                AddParameters(objCmd, arrValues);
                DataTable dt = new DataTable();
                new NpgsqlDataAdapter(objCmd).Fill(dt);
                return dt;
            }
        }

        /// <summary>Runs sSql once for each set of values, all in one transaction; the rows changed.</summary>
        public static int Execute(string sSql, IEnumerable<object[]> lstValues)
        {
            int iRows = 0;
            using (NpgsqlConnection objCon = OpenConnection())
            using (NpgsqlTransaction objTrans = objCon.BeginTransaction())
            using (NpgsqlCommand objCmd = new NpgsqlCommand(sSql, objCon, objTrans))
            {
                foreach (object[] arrValues in lstValues)
                {
                    AddParameters(objCmd, arrValues);
                    iRows += objCmd.ExecuteNonQuery();
                }
                objTrans.Commit();
            }
            return iRows;
        }
    }
}
