/*
 * Helpers the tests share. They point the program's config at a separate test database, rebuild
 * that database and read its tables back as strings. They also run a single CheckData pass and
 * capture its console output. RunCheck goes through SetConfig, so each check reads the settings it
 * has just written.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

using Npgsql;
using RALRIZA.BrimeNex.Priority.BL;
using RALRIZA.BrimeNex.Priority.BL.Service;
using RALRIZA.BrimeNex.Priority.Common;
using RALRIZA.BrimeNex.Priority.Entities.Enums;
using RALRIZA.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALRIZA.BrimeNex.Priority.Tests
{
    /// <summary>
    /// The test database (made from Schema.sql), the test host's config file and one-time checks.
    /// </summary>
    public static class TestSupport
    {
        /// <summary>
        /// Handed to the program as DebugCurrentDateTime, so calls are judged against this time
        /// rather than the clock.
        /// </summary>
        public const string CheckDate = "2026-06-16 12:00:00";

        public static string ConnectionString
        {
            get
            {
                // Keeps the configured server and credentials but always swaps in the
                // brimenex_test database.
                var builder = new NpgsqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["SqlServerConnection"].ConnectionString);
                builder.Database = "brimenex_test";
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// Writes the settings ("key=value") to the config file and re-reads it.
        /// </summary>
        public static void SetConfig(params string[] settings)
        {
            string connection = ConnectionString;
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            foreach (string setting in settings)
            {
                int pos = setting.IndexOf('=');
                // Removing first leaves exactly the new value. A setting with no '=' makes pos -1,
                // and Substring throws.
                config.AppSettings.Settings.Remove(setting.Substring(0, pos));
                config.AppSettings.Settings.Add(setting.Substring(0, pos), setting.Substring(pos + 1));
            }

            // The program itself then connects to the test database as well.
            config.ConnectionStrings.ConnectionStrings["SqlServerConnection"].ConnectionString = connection;
            config.Save(ConfigurationSaveMode.Modified);
            // Without the refresh, ConfigurationManager would keep returning the values it had
            // cached.
            SingletonT<AppConfiguration>.Instance.RefreshConfig();
        }

        public static void ResetDatabase(string data)
        {
            // Dropping the schema removes every table an earlier test left; Schema.sql, from the
            // output folder, then creates them again.
            Execute("DROP SCHEMA public CASCADE; CREATE SCHEMA public;");
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
            // data may hold many statements, and they are sent as one batch.
            Execute(data);
        }

        public static void Execute(string sql)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The rows of a query, each as its values joined by '|'.
        /// </summary>
        public static List<string> Query(string sql)
        {
            var result = new List<string>();
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Invariant culture gives dates as MM/dd/yyyy HH:mm:ss, the form the tests
                        // compare with; a NULL comes out as an empty string.
                        result.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs one CheckData check as of CheckDate, as the program does with IsDebugOneTime; returns what it logged.
        /// </summary>
        public static string RunCheck(bool isDbReadOnly = false, string checkClients = "")
        {
            // ServiceOperationUser=7 is the id the tests later find in PriorityContractId; an
            // empty checkClients checks every customer.
            SetConfig("IsDbReadOnly=" + isDbReadOnly, "IsDebugOneTime=true", "IsDebugCurrentDateTime=true",
                "DebugCurrentDateTime=" + CheckDate, "DebugCheckClients=" + checkClients, "ServiceOperationUser=7");
            var output = new StringWriter();
            // Everything written to the console from here on goes into output, which is returned.
            Console.SetOut(output);

            var config = new SvcConfig("", new List<string> { "operation=CheckData|interval=60" }, false, 0, AppContext.BaseDirectory);
            var task = new PriorityCheckData(MethodEnum.CheckData.ToString(), MethodEnum.CheckData, config);
            task.Start(null);
            // StopProcessHandler uses an AutoResetEvent, so this wait takes the signal and the
            // next run must get a new one.
            Assert.True(SingletonT<StopProcessHandler>.Instance.WaitStopProcess(30000), "the one-time check did not stop the program");
            task.Stop();

            return output.ToString();
        }

        /// <summary>
        /// Each customer's priority as "subscrid|AvailabilityTypeEnum|AvailabilityLevelTypesEnum".
        /// </summary>
        public static List<string> Priorities()
        {
            // Codes are turned back into enum names; a code with no member prints as its number.
            return Query("SELECT c.subscrid, p.AvailabilityCode, p.AvailabilityLevel FROM PriorityCustomers p JOIN Customers c ON c.Id = p.Id ORDER BY c.Id")
                .Select(row => row.Split('|'))
                .Select(f => f[0] + "|" + (AvailabilityTypeEnum)int.Parse(f[1]) + "|" + (AvailabilityLevelTypesEnum)int.Parse(f[2]))
                .ToList();
        }
    }
}
