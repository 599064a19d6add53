using System;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.IO;

namespace Project.LanteRia.SAP.CO
{
	/// <summary>
	/// This class is used to abstract the WWF database, from the Project Server states
	/// the database will always be SQL server.
	/// </summary>
	public class Database
	{
		// SQL page size in number of bytes.
		private const int SQLPAGESIZE = 4096;

		// The database connection and transaction, and transactional mode.
		private SqlConnection connection;
		/// <summary>
		/// Set once by OpenConnection; when true, every prepared command is enlisted in the
		/// transaction and CloseConnection must commit or roll it back.
		/// </summary>
		private bool transactional;
		private SqlTransaction transaction;

		// A array to keep track of all the parameters.
		private ArrayList parameters = new ArrayList();

		// The SQL command object.
		private SqlCommand command = new SqlCommand();

		/// <summary>
		/// Default constructor. Note that this class can also be instantiated empty (the OpenConnection can then be done later)
		/// </summary>
		public Database()
		{
		}

		/// <summary>
		/// This constructor will pass the connection description on to the <see cref="OpenConnection"/> function.
		/// </summary>
		/// <param name="Connection">The connection as specified in the project server states.</param>
		/// <param name="Transactional">True if it is a transactional connection.</param>
		public Database(string Connection, bool Transactional)
		{
			// Opens the connection immediately, so constructing this object can throw if the
			// server cannot be reached.
			OpenConnection(Connection, Transactional);
		}

		/// <summary>
		/// This constructors opens the connection with transactional mode off.
		/// </summary>
		/// <param name="Connection">The connection as specified in the project server states.</param>
		public Database(string Connection)
		{
			// Non-transactional, so each command commits on its own as soon as it runs.
			OpenConnection(Connection);
		}

		/// <summary>
		/// This constructor opens a connection from its separate pieces.
		/// </summary>
		/// <param name="Server">The server.</param>
		/// <param name="Catalog">The initial catalog.</param>
		/// <param name="User">The connection user.</param>
		/// <param name="Password">The connection password (or empty).</param>
		/// <param name="Transactional">True if it is a transactional connection.</param>
		public Database(string Server, string Catalog, string User, string Password, bool Transactional)
		{
			// An empty Password selects integrated security instead of a SQL login; see
			// BuildConnectionString.
			OpenConnection(Server, Catalog, User, Password, Transactional);
		}

		/// <summary>
		/// This function will open a non-transactional connection to the database.
		/// </summary>
		/// <param name="Connection">Connection string as passed from project server.</param>
		public void OpenConnection(string Connection)
		{
			// Shorthand for the transactional flag set to false.
			OpenConnection(Connection, false);
		}

		/// <summary>
		/// This function will open a connection to the database.
		/// </summary>
		/// <param name="Connection">Connection string as passed from project server.</param>
		/// <param name="Transactional">Indicates whether all commands need to be done in a transaction or not.</param>
		/// An exception is thrown when the connection could not be created.
		public void OpenConnection(string Connection, bool Transactional)
		{
			// .NET requires slightly different parameters when compared to OLEDB, so let's extract the pieces and rebuild the connection.
			string Server = Isolate(Connection, "Data Source", "");
			// Keys are matched case-sensitively and as substrings, so "Initial Catalog" must
			// appear with exactly this casing in the passed string.
			string Catalog = Isolate(Connection, "Initial Catalog", "");
			// Only the user is carried over; any password in the passed string is dropped, and the
			// empty password below switches to integrated security.
			string User = Isolate(Connection, "User ID", "");
			// Because an empty NewParameter is passed to Isolate, each piece comes back as the
			// bare value, e.g. "Data Source=srv;..." yields "srv".
			OpenConnection(Server, Catalog, User, "", Transactional);
		}

		/// <summary>
		/// This function will open a connection to the database.
		/// </summary>
		/// <param name="Server">The database server.</param>
		/// <param name="Catalog">The initial catalog.</param>
		/// <param name="User">The user name to use when opening the connection.</param>
		/// <param name="Password">The password for the user account.</param>
		/// <param name="Transactional">Indicates whether all commands need to be done in a transaction or not.</param>
		/// An exception is thrown when the connection could not be created.
		public void OpenConnection(string Server, string Catalog, string User, string Password, bool Transactional)
		{
			// Must be stored before BeginTransaction and before any Prepare call, because both
			// read this flag.
			this.transactional = Transactional;
			// If Open throws, this field still holds the unopened connection and no transaction is
			// begun.
			this.connection = new SqlConnection(BuildConnectionString(Server, Catalog, User, Password));
			this.connection.Open();
			// The transaction is bound to this one connection, so every command must use the same
			// connection for as long as this object is open.
			if (this.transactional)
				this.transaction = connection.BeginTransaction();
			// Clears parameters left over from an earlier use of the same object, so they are not
			// sent with the first command on the new connection.
			ParameterClear();
		}

		/// <summary>
		/// This function closes a connection to the database.
		/// </summary>
		/// <param name="Commit">Indicates whether the transaction needs to commit or rollback (only if transaction is transactionally opened).</param>
		public void CloseConnection(bool Commit)
		{
			// The commit or rollback must run before Close; once the connection is closed the
			// transaction can no longer be committed.
			try
			{
				if (this.transactional)
					if (Commit)
						this.transaction.Commit();
					else
						this.transaction.Rollback();
			}
			finally
			{
				// Reached whether or not the connection was transactional, and also when Commit
				// above throws.
				this.connection.Close();
			}
		}

		/// <summary>
		/// This function closes a connection to the database.
		/// </summary>
		public void CloseConnection()
		{
			// The parameterless form always commits; use CloseConnection(false) to discard the
			// work.
			CloseConnection(true);
		}

		/// <summary>
		/// Removes all parameters that have been added for a command/statement.
		/// </summary>
		public void ParameterClear()
		{
			// Parameters accumulate until cleared, and every later Execute call sends the whole
			// list again, so clear before building each new command.
			parameters.Clear();
		}

		/// <summary>
		/// This function will add a parameter to a command object without a size.
		/// </summary>
		/// <param name="Name">Name of the parameter.</param>
		/// <param name="Type">The SQL type of the parameter.</param>
		/// <param name="Value">The value of the parameter.</param>
		public void Parameter(string Name, SqlDbType Type, object Value)
		{
			// No size is given, so the provider works out the size from the value.
			SqlParameter param = new SqlParameter(Name, Type);
			param.Value = Value;
			parameters.Add(param);
		}

		/// <summary>
		/// This function will add a parameter to a command object with a size.
		/// </summary>
		/// <param name="Name">Name of the parameter.</param>
		/// <param name="Type">The SQL type of the parameter.</param>
		/// <param name="Size">The size of the parameter.</param>
		/// <param name="Value">The value of the parameter.</param>
		public void Parameter(string Name, SqlDbType Type, int Size, object Value)
		{
			// For string types Size is the maximum length in characters; longer values are
			// truncated when sent.
			SqlParameter param = new SqlParameter(Name, Type, Size);
			param.Value = Value;
			parameters.Add(param);
		}

		/// <summary>
		/// This function will add an output parameter to a command object with a size.
		/// </summary>
		/// <param name="Name">Name of the parameter.</param>
		/// <param name="Type">The SQL type of the parameter.</param>
		/// <param name="Size">The size of the parameter.</param>
		/// <param name="Direction">Indicates whether the parameter is a input, output or input/output parameter.</param>
		public void Parameter(string Name, SqlDbType Type, int Size, ParameterDirection Direction)
		{
			// Intended for output or input/output parameters; read the result afterwards with
			// ParameterValue.
			SqlParameter param = new SqlParameter(Name, Type, Size);
			param.Direction = Direction;
			// A null Value means no value is sent for an input/output parameter unless one is set
			// later.
			param.Value = null;
			parameters.Add(param);
		}

		/// <summary>
		/// This function can only be used after a query or procedure has been executed that included at least one output parameter.
		/// </summary>
		/// <param name="Name">Specifies the name of the output parameter that must be returned.</param>
		/// <returns>The parameter object with the value set.</returns>
		public object ParameterValue(string Name)
		{
			// Reads from the command's own parameter collection, so it must be called before the
			// next Execute call, which clears and refills that collection.
			return this.command.Parameters[Name].Value;
		}

		/// <summary>
		/// This function executes a database query and returns a single value.
		/// </summary>
		/// <param name="Query">The query to run.</param>
		/// <returns>Whatever the query was designed to return.</returns>
		public object ExecuteScalarQuery(string Query)
		{
			// Sends every parameter added since the last ParameterClear.
			PrepareQuery(Query);
			// Returns the first column of the first row; a null comes back when there are no rows,
			// and DBNull.Value when the column itself is NULL.
			return this.command.ExecuteScalar();
		}

		/// <summary>
		/// This function executes a database query but does not bother to return the result.
		/// </summary>
		/// <param name="Query">The query to run.</param>
		/// <returns>The number of rows affected by the query.</returns>
		public int ExecuteCommandQuery(string Query)
		{
			// All commands share one SqlCommand object, so the statement text and parameters are
			// replaced on every call.
			PrepareQuery(Query);
			// The count includes rows changed by every statement in a batch; SET NOCOUNT ON in the
			// batch changes it to -1.
			return this.command.ExecuteNonQuery();
		}

		/// <summary>
		/// This function executes a database query but does not bother to return the result
		/// and instead returns a iterateable object. This should always be used for very large
		/// resousets, since a error will occur after about 7500 rows.
		/// </summary>
		/// <param name="Query">The query to run.</param>
		/// <returns>An iterateable object to step through the resulset.</returns>
		public SqlDataReader ExecuteDataReaderQuery(string Query)
		{
			// A reader that is still open holds the connection, and any other command on this
			// object fails until the reader is closed.
			PrepareQuery(Query);
			// SequentialAccess means columns must be read in ascending order, and each column only
			// once.
			return this.command.ExecuteReader(CommandBehavior.SequentialAccess);
		}

		/// <summary>
		/// This function executes a given query and grabs the returned xml and returns it.
		/// </summary>
		/// <param name="Query">The query to run.</param>
		/// <returns>Returns the generated xml in string format.</returns>
		public string ExecuteXmlQuery(string Query)
		{
			// The query must return XML, for example by using FOR XML.
			PrepareQuery(Query);
			// Read through the base XmlReader type; the provider's reader is not an XmlTextReader.
			XmlReader Reader = this.command.ExecuteXmlReader();
			// ReadXml joins every top-level fragment into one string, so a FOR XML result with no
			// root element is still returned whole.
			string XmlText = ReadXml(Reader);
			// The reader must be closed here so the connection can run the next command.
			Reader.Close();
			// Returns the empty string when the query produced no XML.
			return XmlText;
		}

		/// <summary>
		/// This function executes a given query and grabs the returned xml and returns it.
		/// </summary>
		/// <param name="Query">The query to run.</param>
		/// <returns>Returns a XmlTextReader to read the results from.</returns>
		public XmlTextReader ExecuteXmlTextReaderQuery(string Query)
		{
			// The XML is read whole by ExecuteXmlQuery, which closes the provider's reader, and
			// handed back in an XmlTextReader over its fragments.
			return new XmlTextReader(ExecuteXmlQuery(Query), XmlNodeType.Element, null);
		}

		/// <summary>
		/// This function executes a database procedure and returns a single value.
		/// </summary>
		/// <param name="ProcedureName">The procedure to run.</param>
		/// <returns>Whatever the procedure was designed to return.</returns>
		public object ExecuteScalarProcedure(string ProcedureName)
		{
			// The name is sent as-is and the procedure is called with CommandType.StoredProcedure.
			PrepareProcedure(ProcedureName);
			// The return value of the procedure is not what comes back here; only the first cell
			// of the first result set does.
			return this.command.ExecuteScalar();
		}

		/// <summary>
		/// This function executes a database procedure but does not bother to return the result.
		/// </summary>
		/// <param name="ProcedureName">The procedure to run.</param>
		/// <returns>The number of rows affected by the query.</returns>
		public int ExecuteCommandProcedure(string ProcedureName)
		{
			// Output parameters can be read afterwards with ParameterValue.
			PrepareProcedure(ProcedureName);
			// Returns -1 when the procedure turns on SET NOCOUNT.
			return this.command.ExecuteNonQuery();
		}

		/// <summary>
		/// This function executes a database procedure and returns it as a string.
		/// </summary>
		/// <param name="ProcedureName">The procedure to run.</param>
		/// <returns>The raw data of the resultset in string format.</returns>
		public string ExecuteDataProcedure(string ProcedureName)
		{
			// The procedure must return one row whose first column holds binary data encoded as
			// UTF-16.
			PrepareProcedure(ProcedureName);
			// Sequential access lets ReadData stream the column in chunks rather than loading it
			// all at once.
			SqlDataReader Reader = this.command.ExecuteReader(CommandBehavior.SequentialAccess);
			// Reads only the first column of the first row and ignores the rest.
			string SqlData = ReadData(Reader);
			// Closing the reader frees the connection for the next command.
			Reader.Close();
			return SqlData;
		}

		/// <summary>
		/// This function executes a given procedure and returns the results for iteration.
		/// </summary>
		/// <param name="ProcedureName">The procedure to run.</param>
		/// <returns>Returns a iterateable object to step through the resulset.</returns>
		/// This should always be used for very large resousets, since a error will occur after about 7500 rows.
		public SqlDataReader ExecuteDataReaderProcedure(string ProcedureName)
		{
			// The caller owns the reader and must close it.
			PrepareProcedure(ProcedureName);
			return this.command.ExecuteReader(CommandBehavior.SequentialAccess);
		}

		/// <summary>
		/// This function executes a given procedure and grabs the returned xml and returns it.
		/// </summary>
		/// <param name="ProcedureName">The procedure to run.</param>
		/// <returns>Returns the generated xml in string format.</returns>
		public string ExecuteXmlProcedure(string ProcedureName)
		{
			// The procedure must return XML.
			PrepareProcedure(ProcedureName);
			// Read through the base XmlReader type, so no cast is needed here.
			XmlReader Reader = this.command.ExecuteXmlReader();
			// All top-level fragments are joined into one string.
			string XmlText = ReadXml(Reader);
			// Closing the reader frees the connection.
			Reader.Close();
			return XmlText;
		}

		/// <summary>
		/// This function executes a given procedure and grabs the returned xml and returns it.
		/// </summary>
		/// <param name="ProcedureName">The procedure to run.</param>
		/// <returns>Returns a XmlTextReader to read the results from.</returns>
		public XmlTextReader ExecuteXmlTextReaderProcedure(string ProcedureName)
		{
			// The XML is read whole by ExecuteXmlProcedure and handed back in an XmlTextReader
			// over its fragments.
			return new XmlTextReader(ExecuteXmlProcedure(ProcedureName), XmlNodeType.Element, null);
		}

		/// <summary>
		/// Checks whether a returned value could be null or not.
		/// </summary>
		/// <param name="Value">The value to check (since nulls are well...null, so no type is supplied).</param>
		/// <returns>True if the value is null, else it returns false.</returns>
		public bool IsNull(object Value)
		{
			// Checks only for a C# null; DBNull.Value from the database returns false.
			if (Value == null)
				return true;
			return false;
		}

		/// <summary>
		/// This function retrieves the index for a given column
		/// identified by the passed in name from the current resultset.
		/// </summary>
		/// <param name="Reader">SQLReader object as returned from a query.</param>
		/// <param name="Name">Name of column to find in the resultset.</param>
		/// <returns>-1 in case the column name could not be found, otherwise the position (0-based).</returns>
		public int DataReaderColumn(SqlDataReader Reader, string Name)
		{
			// Names are compared case-sensitively and the first match wins, so duplicate column
			// names return the lowest index.
			for (int n = 0; n < Reader.FieldCount; n++)
				if (Reader.GetName(n) == Name)
					return n;
			// A value of -1 means the column was not found; check for it before passing the index
			// to any Get call.
			return -1;
		}

		/// <summary>
		/// This function converts a SQLReader loaded with a resultset into a string with XML.
		/// </summary>
		/// <param name="Reader">SQLReader object as returned from a query.</param>
		/// <param name="Name">The overall name of the xml document.</param>
		/// <param name="ItemName">Each dataset will become an item where the column names are the attributes.</param>
		/// <returns>A string with xml in it.</returns>
		public string DataReaderToXml(SqlDataReader Reader, string Name, string ItemName)
		{
			// Create the buffer to write to.
			if (ItemName.Length == 0)
				ItemName = "Item";
			// The document is built in memory and returned as a string.
			StringBuilder builder = new StringBuilder();
			StringWriter writer = new StringWriter(builder);
			// No formatting is set, so the XML is written on one line with no indentation.
			XmlWriter xmlWriter = new XmlTextWriter(writer);

			// Open the document.
			xmlWriter.WriteStartElement(Name);

			// Loop through each row in the resultset.
			while (Reader.Read())
			{
				// Create a new item node.
				xmlWriter.WriteStartElement(ItemName);

				// Loop through every column and store the name and value.
				for (int n = 0; n < Reader.FieldCount; n++)
				{
					// A NULL column is written as an empty value.
					string FieldText = "";

					// Convert the various types.
					if (!Reader.IsDBNull(n))
					switch (Reader.GetDataTypeName(n))
					{
							// These cases match the SQL type name exactly as reported by
							// GetDataTypeName.
							case "tinyint":
								FieldText = Convert.ToString(Reader.GetByte(n));
								break;
							// Only int is handled here; bigint and smallint fall through to the
							// default case.
							case "int":
								FieldText = Convert.ToString(Reader.GetInt32(n));
								break;
							// varchar and nvarchar(max) columns report their own type names and
							// are not matched by this case.
							case "nvarchar":
								FieldText = Reader.GetString(n);
								break;
							// The decimal is turned into text using the current culture, so the
							// decimal separator follows that culture.
							case "money":
								FieldText = Convert.ToString(Reader.GetDecimal(n));
								break;
							// char values keep their right-hand space padding.
							case "char":
								FieldText = Convert.ToString(Reader.GetString(n));
								break;
							// Any type not listed above is written with this placeholder text
							// instead of its value.
							default:
								FieldText = "*** UNKNOWN TYPE ***";
								break;
					}
					// Write the column name and value.
					xmlWriter.WriteAttributeString(Reader.GetName(n), FieldText);
				}

				// End the item.
				xmlWriter.WriteEndElement();
			}

			// Close the document.
			xmlWriter.WriteEndElement();

			// Close the database reader.
			Reader.Close();

			// Store the text.
			string Text = builder.ToString();

			// Close the XML writer.
			xmlWriter.Close();
			// The text was taken from the builder before the writers closed, so closing them
			// cannot alter it.
			writer.Close();
			
			// The reader passed in has also been closed, so the caller cannot use it again.
			return Text;
		}

		/// <summary>
		/// The function isolates the substring between the specified parameter and the next ";".
		/// </summary>
		/// <param name="Text">The text to search.</param>
		/// <param name="Parameter">The parameter to search for.</param>
		/// <param name="NewParameter">The parameter to replace the old parameter with.</param>
		/// <returns>the substring.</returns>
		private string Isolate(string Text, string Parameter, string NewParameter)
		{
			// An empty Text starts the result with the key name; otherwise it starts with
			// NewParameter. With NewParameter "" and a non-empty Text, the result is the value
			// alone.
			string Return = (Text.Length == 0 ? Parameter : NewParameter);
			// The "=" is added only when a replacement key is given, turning the result into a
			// "key=value" pair.
			if (NewParameter.Length > 0)
				Return += "=";
			// A case-sensitive substring search; the key can also match inside a longer key, and
			// only the first match is used.
			int StartPos = Text.IndexOf(Parameter);
			// An empty Text returns "" here, so the prefix built above never comes back.
			if (StartPos == -1)
				return "";
			StartPos += Parameter.Length;
			// The key must be followed directly by "="; a space before the "=" counts as no match.
			// A key at the very end of Text makes Substring throw.
			if (Text.Substring(StartPos, 1) != "=")
				return "";
			++StartPos;
			// The search starts at the value's start, so an empty value stays empty.
			int EndPos = Text.IndexOf(';', StartPos);
			// A key with no ";" after it takes the rest of the string as its value.
			if (EndPos == -1)
				Return += Text.Substring(StartPos);
			else
				Return += Text.Substring(StartPos, EndPos - StartPos);
			// Example: Text "Data Source=srv;Initial Catalog=db" with Parameter "Data Source"
			// gives "srv".
			return Return;
		}

		/// <summary>
		/// This function builds the .NET compliant connection string (in the same manner as the ADO compliant connection string passed in by Project Server).
		/// </summary>
		/// <param name="Server">The server.</param>
		/// <param name="Catalog">The initial catalog.</param>
		/// <param name="User">The connection user.</param>
		/// <param name="Password">The connection password (or empty).</param>
		/// <returns>The connection string.</returns>
		private string BuildConnectionString(string Server, string Catalog, string User, string Password)
		{
			// Prepare the password.
			string PasswordString = (Password.Length == 0 ? "Integrated Security=SSPI" : "password=" + Password);

			// Build the final connection string.
			return "SERVER=" + Server + ";INITIAL CATALOG=" + Catalog + ";user id=" + User + ";" + PasswordString;
		}

		/// <summary>
		/// Copies all parameters from the arraylist to the passed in command object (so it will be clean again afterwards).
		/// </summary>
		/// <param name="Command">The command to add the parameters to.</param>
		private void PrepareParameters(SqlCommand Command)
		{
			// Clear up previous (invalidated pointers) parameters.
			Command.Parameters.Clear();

			// Add all parameters filled in since the last Execute<functionname> call.
			for (int n = 0; n < this.parameters.Count; n++)
				Command.Parameters.Add(this.parameters[n]);
		}

		/// <summary>
		/// This routine prepares a query for execution.
		/// </summary>
		/// <param name="Query">The statement to execute.</param>
		private void PrepareQuery(string Query)
		{
			command.CommandType = CommandType.Text;
			command.CommandText = Query;
			PrepareParameters(this.command);
			this.command.Connection = this.connection;
			if (this.transactional)
				this.command.Transaction = this.transaction;
		}

		/// <summary>
		/// This routine prepares a procedure for execution.
		/// </summary>
		/// <param name="ProcedureName">The procedure to execute.</param>
		private void PrepareProcedure(string ProcedureName)
		{
			this.command.CommandType = CommandType.StoredProcedure;
			command.CommandText = ProcedureName;
			PrepareParameters(this.command);
			this.command.Connection = this.connection;
			if (this.transactional)
				this.command.Transaction = this.transaction;
		}

		/// <summary>
		/// This function will read all data from the specified reader.
		/// </summary>
		/// <param name="Reader">The sql reader that has the first result set connected.</param>
		/// <returns>The data as read from the reader.</returns>
		///	The database will return all the data for a specified buffer. So keep reading till
		/// we're completely done.
		private string ReadData(SqlDataReader Reader)
		{
			// Read the first row from the table (will always be 1 and one result set only).
			Reader.Read();

			// Get the length of the returned data in bytes.
			long Length = Reader.GetBytes(0, 0, null, 0, 0);

			// Allocate a byte array to hold all data.
			byte[] Data = new byte[Length];

			// Loop through the data in parts of the SQL page size (4096).
			for (long Offset = 0, n = 0; Offset < Length; n += SQLPAGESIZE)
				Offset += Reader.GetBytes(0, n, Data, (int)n, (int)Math.Min(SQLPAGESIZE, Length - n));
			// Convert it to unicode and return it.
			return System.Text.Encoding.Unicode.GetString(Data, 0, (int)Length);
		}

		/// <summary>
		/// This function will read all xml from the specified reader.
		/// </summary>
		/// <param name="Reader">The sql reader that has the first result set connected.</param>
		/// <returns>The data as read from the reader.</returns>
		///	The database will return all the data for a specified buffer. So keep reading till
		/// we're completely done.
		private string ReadXml(XmlReader Reader)
		{
			// Do the loop.
			StringBuilder builder = new StringBuilder();
			Reader.Read();
			while (Reader.ReadState != ReadState.EndOfFile)
				builder.Append(Reader.ReadOuterXml());
			return builder.ToString();
		}
	}
}
