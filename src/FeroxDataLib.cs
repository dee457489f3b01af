/*
 * The parts of the Ferox data library that Ask Ferox calls: the main connection string from the
 * config file, the signed-in user's name, and the company parameters read from the database's
 * Parameters table (one row: CompanyName, BranchCode, VAT).
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace FeroxDataLib
{
    /// <summary>Connection settings from ferox.exe.config.</summary>
    public static class DbConfig
    {
        /// <summary>The "Main" connection string; ConfigurationErrorsException when it is missing.</summary>
        public static string MainConnectionString
        {
            get
            {
                ConnectionStringSettings main = ConfigurationManager.ConnectionStrings["Main"];
                if (main == null || string.IsNullOrWhiteSpace(main.ConnectionString))
                {
                    throw new ConfigurationErrorsException("The Main connection string is missing from ferox.exe.config.");
                }
                return main.ConnectionString;
            }
        }
    }

    /// <summary>Who is signed in to Ferox.</summary>
    public static class AppSession
    {
        /// <summary>The signed-in user's name, set at start-up.</summary>
        public static string UserName { get; set; }
    }

    /// <summary>Company parameters, read from the Parameters table of the main database.</summary>
    public static class Parameters
    {
        public static string GetCompanyName()
        {
            return Convert.ToString(Read("CompanyName"));
        }

        public static string GetBranchCode()
        {
            return Convert.ToString(Read("BranchCode"));
        }

        public static decimal GetVAT()
        {
            object vat = Read("VAT");
            return vat == null ? 0m : Convert.ToDecimal(vat);
        }

        /// <summary>One column of the Parameters row; null when the row or the value is missing.</summary>
        private static object Read(string column)
        {
            using (SqlConnection conn = new SqlConnection(DbConfig.MainConnectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT TOP (1) " + column + " FROM dbo.Parameters", conn))
            {
                conn.Open();
                object value = cmd.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }
    }
}
