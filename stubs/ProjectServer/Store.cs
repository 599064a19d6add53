// Stand-in for Project Server: its data, kept in one SQLite file that the SQL Server stand-in shares.
using System;
using System.Data;
using Mono.Data.Sqlite;

namespace ProjectServerStandIn
{
	public static class Store
	{
		static SqliteConnection db;
		public static readonly object Lock = new object();

		/// <summary>
		/// Only a few columns of Project Server's MSP_ tables are kept, with SQLite types, while
		/// Project Server keeps its MSP_ tables in SQL Server with many more columns.
		/// </summary>
		const string Schema =
			"CREATE TABLE IF NOT EXISTS MSP_PROJECTS (PROJ_ID INTEGER PRIMARY KEY, PROJ_NAME TEXT, PROJ_TYPE INTEGER DEFAULT 0, PROJ_EXT_EDITED INTEGER DEFAULT 0, PROJ_EXT_EDITED_TEXT INTEGER DEFAULT 0, PROJ_CHECKEDOUT INTEGER DEFAULT 0, PROJ_START_DATE TEXT);" +
			"CREATE TABLE IF NOT EXISTS MSP_TASKS (PROJ_ID INTEGER, TASK_ID INTEGER, TASK_UID INTEGER, TASK_NAME TEXT, TASK_OUTLINE_NUM TEXT, TASK_OUTLINE_LEVEL INTEGER);" +
			"CREATE TABLE IF NOT EXISTS MSP_TEXT_FIELDS (PROJ_ID INTEGER, TEXT_CATEGORY INTEGER, TEXT_REF_UID INTEGER, TEXT_FIELD_ID INTEGER, TEXT_VALUE TEXT);" +
			"CREATE TABLE IF NOT EXISTS MSP_RESOURCES (RES_EUID INTEGER PRIMARY KEY, RES_NAME TEXT, RES_EMAIL TEXT, RES_NT_ACCOUNT TEXT, RES_STD_RATE TEXT, RES_OVT_RATE TEXT, RES_IS_ACTIVE INTEGER DEFAULT 1, RES_CHECKEDOUT INTEGER DEFAULT 0, RES_IS_GENERIC INTEGER DEFAULT 0);" +
			"CREATE TABLE IF NOT EXISTS MSP_OUTLINE_CODES (CODE_UID TEXT PRIMARY KEY, CODE_NAME TEXT, CODE_TYPE INTEGER, CODE_MASKS TEXT);" +
			"CREATE TABLE IF NOT EXISTS MSP_OUTLINE_CODE_VALUES (VALUE_UID INTEGER PRIMARY KEY, CODE_UID TEXT, PARENT_UID INTEGER, VALUE TEXT, DESCRIPTION TEXT);" +
			"CREATE TABLE IF NOT EXISTS MSP_PROJECT_RESOURCES (PROJ_ID INTEGER, RES_UID INTEGER, RES_NAME TEXT, RES_EUID INTEGER);" +
			"CREATE TABLE IF NOT EXISTS MSP_ASSIGNMENTS (PROJ_ID INTEGER, ASSN_UID INTEGER, TASK_UID INTEGER, RES_UID INTEGER);" +
			"CREATE TABLE IF NOT EXISTS MSP_TIMEPHASED_DATA (PROJ_ID INTEGER, ASSN_UID INTEGER, TD_TYPE INTEGER, TD_START TEXT, TD_FINISH TEXT, TD_UNIT INTEGER, TD_VALUE TEXT);" +
			"CREATE TABLE IF NOT EXISTS MSP_PROJECT_CODE_VALUES (PROJ_ID INTEGER, CODE_UID TEXT, VALUE_UID INTEGER);" +
			// The global projects: 1 holds the enterprise resources (type 2), 2 the enterprise global (type 3).
			"INSERT OR IGNORE INTO MSP_PROJECTS (PROJ_ID, PROJ_NAME, PROJ_TYPE) VALUES (1, 'Enterprise Resources', 2);" +
			"INSERT OR IGNORE INTO MSP_PROJECTS (PROJ_ID, PROJ_NAME, PROJ_TYPE) VALUES (2, 'Enterprise Global', 3);";

		public static string File { get; private set; }

		public static void Open(string file)
		{
			File = file;
			db = new SqliteConnection("Data Source=" + file);
			db.Open();
			Execute("PRAGMA busy_timeout = 10000;" + Schema);
		}

		public static int Execute(string sql, params object[] args)
		{
			using (SqliteCommand cmd = Command(sql, args))
				return cmd.ExecuteNonQuery();
		}

		public static object Scalar(string sql, params object[] args)
		{
			using (SqliteCommand cmd = Command(sql, args))
			{
				object o = cmd.ExecuteScalar();
				return o == DBNull.Value ? null : o;
			}
		}

		public static DataTable Query(string sql, params object[] args)
		{
			using (SqliteCommand cmd = Command(sql, args))
			using (IDataReader reader = cmd.ExecuteReader())
			{
				DataTable table = new DataTable();
				table.Load(reader);
				return table;
			}
		}

		/// <summary>Values are bound as @p0, @p1, … in order.</summary>
		static SqliteCommand Command(string sql, object[] args)
		{
			SqliteCommand cmd = new SqliteCommand(sql, db);
			for (int i = 0; i < args.Length; i++)
				cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
			return cmd;
		}

		public static SqliteCommand Command(string sql, System.Collections.Generic.IDictionary<string, object> parameters)
		{
			SqliteCommand cmd = new SqliteCommand(sql, db);
			foreach (System.Collections.Generic.KeyValuePair<string, object> p in parameters)
				cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
			return cmd;
		}

		public static long NextID(string table, string column, string where, params object[] args)
		{
			return Convert.ToInt64(Scalar("SELECT IFNULL(MAX(" + column + "), 0) + 1 FROM " + table + " " + where, args));
		}
	}
}
