/*
 * Finds new and changed records in an external source (an ODBC database, a Diamant system reached
 * through a configuration file, or an Exchange contact store) and writes each one to an export
 * file. A reader method pulls rows or objects, hashes each one and compares the hash with the one
 * stored for the same key in syncBase. A missing key, a changed hash or a table marked
 * UpdateAlways makes AddToUpdateTable format the configured fields into syncValues. DoWork and
 * DoQuickSearch then pass syncValues to WriteExportData, which writes one dvimport or xml file per
 * record, or one tab-separated txt file. For dvimport and xml it records the new hashes through
 * UpdateSyncBase, and syncBase.SaveData persists them afterwards.
 */
namespace brarenia.ObjectSync
{
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;
    using System.IO;
    using System.Text;
    using System.Xml;
    using brarenia.dv;
    using brarenia.fi.diamant;
    using log4net;
    using System.Linq;
    using System.Globalization;

    /// <summary>
    /// A connection to the database and storage for data between sessions (databases).
    /// </summary>
    public class SyncLink
    {
        /// <summary>
        /// Static, so the record count is shared by every SyncLink in the process. GetOdbcData and
        /// GetQuickSearchResult reset it to 0. GetExchangeData, GetDiamantData and
        /// GetDiamantCreditor only increment it and compare it with their amount limit, so they
        /// continue from whatever value it already holds.
        /// </summary>
        public static int amountCounter = 0;
        /// <summary>
        /// Passed to SyncDataBase together with the object name; the debug log names it as the
        /// place the earlier sync values are loaded from.
        /// </summary>
        private string _workDirectory;
        // contains clean content of previous synchronisation
        private Dictionary<string, Dictionary<string, string>> syncValues = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Used by GetData, CheckConnection, GetOdbcData and GetQuickSearchResult. GetDiamantData,
        /// GetDiamantCreditor and GetExchangeData read _table.ConnectionString directly, so the
        /// ConnectionString setter does not reach them.
        /// </summary>
        private string _connectionString;
        private string _selectQuery;
        /// <summary>
        /// Number placed at the front of export file names by WriteExportData; DoWork sets it from
        /// its tableNo argument before reading.
        /// </summary>
        private int tableCounter;
        /// <summary>
        /// Holds the key (ForeignKey) and HashValue of each record known to the sync. It is created
        /// only by the constructors that take a work directory, and only when the table is active;
        /// the readers, UpdateSyncBase and DoWork use it without a null check, while GetData and
        /// CheckConnection do not touch it.
        /// </summary>
        private SyncDataBase syncBase;
        /// <summary>
        /// Table configuration: import type, key field, field definitions, export mode, output path
        /// and the UpdateAlways flag.
        /// </summary>
        private ObjectType _table;

        /// <summary>
        /// Write-only; replaces the connection string taken from the table in the constructor.
        /// </summary>
        public string ConnectionString
        {
            set
            {
                this._connectionString = value;
            }
        }

        /// <summary>
        /// Write-only; replaces the select statement taken from the table. GetQuickSearchResult
        /// always builds on it, and GetData, GetOdbcData and GetDiamantData fall back to it when
        /// they get no query of their own.
        /// </summary>
        public string SelectQuery
        {
            set
            {
                this._selectQuery = value;
            }
        }
        
        private ILog _log { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncLink"/> class.
        /// Default CTOR
        /// </summary>
        public SyncLink()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncLink"/> class.
        /// </summary>
        /// <param name="table">
        /// The table.
        /// </param>
        /// <param name="log">
        /// The log.
        /// </param>
        public SyncLink(ObjectType table, ILog log)
        {
            // This constructor creates no syncBase, so on its own it leaves the instance ready for
            // GetData and CheckConnection but not for the reading and export methods.
            this._log = log;
            this._connectionString = table.ConnectionString;
            this._selectQuery = table.SelectStatement;
            this._table = table;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncLink"/> class.
        /// </summary>
        /// <param name="table">
        /// The table.
        /// </param>
        /// <param name="log">
        /// The log.
        /// </param>
        /// <param name="workDirectory">
        /// The work Directory.
        /// </param>
        public SyncLink(ObjectType table, ILog log, string workDirectory): this(table, log)
        {
            this._workDirectory = workDirectory;

            // An inactive table gets no syncBase at all.
            if (this._table.IsActive)
            {
                // With UpdateAlways the loaded data is dropped right after construction, so the
                // first reader creates an empty list and every record is queued as new; the
                // UpdateAlways check in the readers queues every record as well.
                this.syncBase = new SyncDataBase(table.DocuvitaObjectName, this._workDirectory);
                this._log.DebugFormat("Load oldSyncValues from {0}.", _workDirectory);

                // UpdateAlways contains matching list
                if (this._table.UpdateAlways)
                    this.syncBase.Data = null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncLink"/> class.
        /// </summary>
        /// <param name="table">
        /// The table.
        /// </param>
        /// <param name="log">
        /// The log.
        /// </param>
        /// <param name="workDirectory">
        /// The work Directory.
        /// </param>
        public SyncLink(ObjectType table, ILog log, string workDirectory, int tableCounter): this(table, log)
        {
            // Same as the previous constructor except that tableCounter is handed to SyncDataBase;
            // the tableCounter field used in file names is still set only by DoWork.
            this._workDirectory = workDirectory;

            if (this._table.IsActive)
            {
                this.syncBase = new SyncDataBase(table.DocuvitaObjectName, this._workDirectory, tableCounter);
                this._log.DebugFormat("Load oldSyncValues from {0}.", _workDirectory);

                // UpdateAlways contains matching list
                if (this._table.UpdateAlways)
                    this.syncBase.Data = null;
            }
        }

        /// <summary>
        /// The connect.
        /// </summary>
        /// <param name="query">Optional query. If no query is given the query on connection data will used.</param>
        /// <returns>
        /// The connection for the read.
        /// </returns>
        public OdbcDataReader GetData(string query = "")
        {
            // Initialize query
            var currentQuery = query;
            
            // A null or empty query falls back to the configured select statement.
            if (string.IsNullOrEmpty(query))
                currentQuery = this._selectQuery; 

            // Check connection
            if (string.IsNullOrEmpty(this._connectionString))
            {
                this._log.WarnFormat("No connection string was enterd.");
                return null;
            }

            if (string.IsNullOrEmpty(currentQuery))
            {
                this._log.WarnFormat("No query was enterd.");
                return null;
            }

            // Initialize Result
             OdbcDataReader result = null;

            // Open connection; the returned reader closes it when it is closed
            var connection = new OdbcConnection(this._connectionString);
            {
                // The connection is not in a using block because the reader returned with
                // CommandBehavior.CloseConnection closes it when the caller closes the reader. The
                // caller owns the returned reader and must close it.
                var command = new OdbcCommand(currentQuery, connection);
                try
                {
                    // Load values
                    this._log.Debug("Try to open database connection.");
                    connection.Open();
                    if (connection.State == System.Data.ConnectionState.Open)
                        this._log.Debug("Database conection openend.");
                    else
                    {
                        this._log.Debug("Could not open database connection.");
                        return null;
                    }

                    // CloseConnection ties the connection's lifetime to the reader, so after this
                    // line the finally block must leave the connection open.
                    result = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    this._log.Info("Database sucessfully created.");

                }
                catch (Exception e)
                {
                    // Any failure is logged and the method returns null. Since no reader owns the
                    // connection in that case, the finally block closes it.
                    this._log.Error(e);
                }
                finally
                {
                    // Close connection unless the reader holds it
                    if (result == null && connection.State == System.Data.ConnectionState.Open)
                    {
                        this._log.Debug("Close database connetion.");
                        connection.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The check connection.
        /// </summary>
        /// <returns>
        /// Connection available?
        /// </returns>
        public bool CheckConnection()
        {
            // Returns true only when Open succeeds and the state reads Open. Exceptions are logged
            // and give false. The connection is closed again before returning, and the using block
            // disposes it.
            var result = false;

            // Open connection
            using (var connection = new OdbcConnection(this._connectionString))
            {
                try
                {
                    connection.Open();

                    // Check connection
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        _log.Debug("Database conection openend.");
                        result = true;
                    } 
                    else
                        this._log.Debug("Could not open database connection.");
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
                finally
                {
                    // Close connection
                    if (connection.State == System.Data.ConnectionState.Open)
                    {
                        _log.Debug("Close database connetion.");
                        connection.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The do work.
        /// </summary>
        /// <param name="amount">The number of entries which can handle.</param>
        /// <param name="tableNo">
        /// The table No.
        /// </param>
        public void DoWork(int amount, int tableNo = 0)
        {
            // Passes an empty query, so the reader uses the configured select statement.
            tableCounter = tableNo;
            this.DoWork(string.Empty, amount, tableNo);
        }

        /// <summary>
        /// The do work.
        /// </summary>
        /// <param name="query">
        /// The query.
        /// </param>
        /// <param name="amount"></param>
        /// /// <param name="tableNo">
        /// The table No.
        /// </param>
        public void DoWork(string query, int amount = int.MaxValue, int tableNo = 0)
        {
            // The import type picks the reader. Each reader fills syncValues through
            // AddToUpdateTable with the records that are new or changed.
            tableCounter = tableNo;
            if (this._table.ImportType == ImportType.Odbc)
            {
                GetOdbcData(query, amount);
            }

            if (this._table.ImportType == ImportType.Diamant)
            {
                GetDiamantData(query, amount);
            }

            if (this._table.ImportType == ImportType.Exchange)
            {
                GetExchangeData(amount);
            }

            // Records queued before a reader stopped early, for example at the license limit or
            // after an exception, are still exported and saved here.
            if (this.syncValues.Count != 0)
            {
                this.WriteExportData(this._table.OutputPath);

                // Keep syncBase up to date
                this._log.InfoFormat("Save sync data for table {0}.", this._table.DocuvitaObjectName);
                // Runs after WriteExportData, so the hashes that UpdateSyncBase changed are the
                // ones persisted.
                this.syncBase.SaveData();
            }
            else
            {
                this._log.InfoFormat("No update for table {0} needed.", this._table.DocuvitaObjectName);
            }
        }

        /// <summary>
        /// The get exchange data.
        /// </summary>
        /// <param name="amount">
        /// The amount.
        /// </param>
        protected internal void GetExchangeData(int amount)
        {
            var amountRead = 0;
            var amountUpdate = 0;

            // Exchange takes its logger through a static field, so it is set before the instance
            // is created; LogOn has to run before the search.
            Exchange.log = this._log;

            var exchange = new Exchange(this._table.ConnectionString);
            exchange.LogOn();
            var results = exchange.FindAllContactsAndContactGroups();

            foreach (var r in results)
            {
                // Combined from the non-empty property strings in the same way as in
                // GetDiamantData; int arithmetic wraps on overflow in C#'s default unchecked
                // context.
                var hash = 0;
                foreach (var p in r.GetProperties())
                {
                    if (!string.IsNullOrEmpty(p.FieldValueString))
                        hash = hash * 31 + p.FieldValueString.GetHashCode();
                }
                // Here the key is the Exchange UniqueId property, not the table's configured key
                // field.
                var idField = r.GetPropertyValueS("UniqueId");
            
                if(this.syncBase.Data == null)
                    this.syncBase.Data = new List<ShadowValues>();

                // A key with no stored entry, or UpdateAlways, queues the record. Otherwise it is
                // queued only when its hash differs from the stored one. Only the changed records
                // count in amountUpdate.
                if (this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault() == null || this._table.UpdateAlways)
                {
                    // Create new
                    AddToUpdateTable(r, idField, hash);
                }
                else
                {
                    // Check change
                    // Change detected
                    var hashValue = this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault().HashValue;
                    if (hash != hashValue)
                    {
                        AddToUpdateTable(r, idField, hash);
                        amountUpdate++;
                    }
                    else
                    {
                        // No change detected.
                    }
                }

                // The check comes after the record is queued and before the counter is
                // incremented; the trace is the same as in GetOdbcData.
                if (amount < amountCounter)
                {
                    this._log.Warn("You do not have enough licenses for this object type. Synchronization will be exit.");
                    return;
                }
                amountCounter++;

                amountRead++;
            }

            this._log.DebugFormat("Exchange: {0} records read, {1} records updated", amountRead, amountUpdate);
        }

        /// <summary>
        /// The do quick search for an object.
        /// </summary>
        /// <param name="keyFieldValue">
        /// The key field value.
        /// </param>
        public void DoQuickSearch(string keyFieldValue)
        {
            
            // Only the ODBC type runs a lookup. For Diamant the method writes and saves nothing;
            // for the other types it exports whatever syncValues holds at that point.
            if (this._table.ImportType == ImportType.Odbc)
            {
                this.GetQuickSearchResult(keyFieldValue);
            }

            if (this._table.ImportType == ImportType.Diamant)
            {
            }
            else if (this.syncValues.Count != 0)
            {
                this.WriteExportData(this._table.OutputPath);

                // Keep syncBase up to date
                this._log.DebugFormat("Save Quicksync data for table {0}.", this._table.DocuvitaObjectName);
                this.syncBase.SaveData();
            }
            else
            {
                this._log.DebugFormat("No update for table {0} needed.", this._table.DocuvitaObjectName);
            }
        }

        /// <summary>
        /// The get quick search result and return it.
        /// </summary>
        /// <param name="keyFieldValue">
        /// The key field value.
        /// </param>
        /// <returns></returns>
        protected internal void GetQuickSearchResult(string keyFieldValue)
        {
            // An empty key ends the search without any log entry.
            if (string.IsNullOrEmpty(keyFieldValue)) return;

            if (string.IsNullOrEmpty(_connectionString))
            {
                _log.WarnFormat("No connection string was entered.");
            }
            else if (string.IsNullOrEmpty(_selectQuery))
            {
                _log.WarnFormat("No query was entered.");
            }
            else
            {
                // For select "SELECT a, b FROM T" and key field "ID" this gives "SELECT a, b FROM
                // T where ID = ?", with the key passed as a parameter.
                string quickSearchQuery = string.Format("{0} where {1} = ?", this._selectQuery, this._table.KeyField.FieldName);

                // For a numeric key field, text that parses under the invariant culture is sent as
                // a decimal; "1.5" becomes 1.5 whatever the machine culture is. Text that does not
                // parse is sent as a string.
                object keyParameter = keyFieldValue;
                decimal numericKey;
                if (this._table.KeyField.FieldType == FieldTypes.Nummeric
                    && decimal.TryParse(keyFieldValue, NumberStyles.Any, CultureInfo.InvariantCulture, out numericKey))
                    keyParameter = numericKey;
            
                OdbcDataReader reader = null;

                using (var connection = new OdbcConnection(_connectionString))
                {
                    var command = new OdbcCommand(quickSearchQuery, connection);
                    // ODBC binds ? markers by position, so this value fills the single marker; the
                    // name "key" plays no part in the binding.
                    command.Parameters.AddWithValue("key", keyParameter);
                    // Resets the shared counter; the quick search never compares it with a limit.
                    amountCounter = 0;
                    try
                    {
                        // Load values
                        _log.Debug("Try to open database connection.");
                        connection.Open();
                        if (connection.State == System.Data.ConnectionState.Open)
                            _log.Debug("Database connection opened.");
                        else
                        {
                            _log.Warn("Could not open database connection.");
                            return;
                        }

                        // Opened without CloseConnection; the connection is closed by the code
                        // below and disposed by the using block.
                        reader = command.ExecuteReader();

                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var hash = 0;
                                for (var i = 0; i < reader.FieldCount; i++)
                                {
                                    // Each step multiplies by 31 and adds the column hash, so
                                    // every column counts. For example, starting at 0 with column
                                    // hashes 10 and 20 gives 10, then 10*31+20 = 330. The result is
                                    // compared with hashes saved in earlier runs, so it only
                                    // detects changes if GetHashCode gives the same number for the
                                    // same value from run to run.
                                    hash = hash * 31 + reader[i].GetHashCode();
                                }

                                var idField = GetIdField(reader);

                                _log.DebugFormat("KeyValue: {0} with hash code: {1} found.", idField, hash);

                                if(this.syncBase.Data == null)
                                    this.syncBase.Data = new List<ShadowValues>();
                            
                                // Same rule as in GetOdbcData: a key unknown to syncBase, or
                                // UpdateAlways, queues the row; otherwise only a changed hash
                                // does.
                                if (this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault() == null || this._table.UpdateAlways)
                                {
                                    // Create new
                                    _log.InfoFormat("New entry found in database. KeyValue: {0}.", idField);
                                    AddToUpdateTable(reader, idField, hash);
                                }
                                else
                                {
                                    // Check change
                                    var oldHash = this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault().HashValue;
                                    if (hash != oldHash)
                                    {
                                        // Change detected
                                        _log.DebugFormat("Update values for KeyValue: {0}.", idField);
                                        AddToUpdateTable(reader, idField, hash);
                                    }
                                    else
                                    {
                                        // No change detected.
                                        _log.DebugFormat("No update needed for KeyValue: {0}.", idField);
                                    }
                                }
                            }
                        }
                        else
                        {
                            _log.WarnFormat("No rows found. Statement: {0}", quickSearchQuery);
                        }

                        // On the normal path the reader is closed here. After an exception only
                        // the connection is closed, in finally.
                        reader.Close();

                        // Close connection
                        if (connection.State == System.Data.ConnectionState.Open)
                        {
                            _log.Debug("Close database connection.");
                            connection.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Error(e);
                    }
                    finally
                    {
                        
                        // Close connection
                        if (connection.State == System.Data.ConnectionState.Open)
                        {
                            _log.Debug("Close database connection.");
                            connection.Close();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The get diamant data.
        /// </summary>
        /// <param name="query">
        /// The query.
        /// </param>
        /// <param name="amount">
        /// The amount.
        /// </param>
        protected internal void GetDiamantData(string query, int amount)
        {
            var amountRead = 0;
            var amountUpdate = 0;
            var currentQuery = query;
            // A null or empty query falls back to the configured select statement.
            if (string.IsNullOrEmpty(query))
                currentQuery = this._selectQuery; 
            
            try
            {
                // For Diamant the connection string is a configuration file path. A path that
                // starts with a backslash, or has no colon (for example "cfg\\diamant.xml"), is
                // prefixed with the application base directory; "C:\\cfg\\diamant.xml" contains a
                // colon and is used as it is.
                var configPath = this._table.ConnectionString;
                if (configPath.StartsWith("\\"))
                    configPath = AppDomain.CurrentDomain.BaseDirectory + configPath;
                else if (!configPath.Contains(":"))
                    configPath = AppDomain.CurrentDomain.BaseDirectory + configPath;

                if (!File.Exists(configPath))
                {
                    this._log.WarnFormat("Configuration file {0} not found.", configPath);
                    return;
                }

                IList<XdvObject> returnedLines=null;
                // Cleared only for the booking key export, which yields no records, so an empty
                // result there is not warned about.
                var warnNoResult = true;

                // Create business object from sql select query
                if (currentQuery.ToUpper().Contains("DEBITOR"))
                {
                    // The query text picks the object kind, checked case-insensitively in order:
                    // DEBITOR, then CREDITOR or KREDITOR, then BOOKINGKEY. A query matching none
                    // of them leaves returnedLines null and logs a warning.
                    var diamantDebitor = new Diamantdebitor();
                    diamantDebitor.Configuration = DiamantConfig.LoadConfig(configPath);
                    diamantDebitor.Log = this._log;

                    // Only the column list between SELECT and FROM is passed on; any FROM or WHERE
                    // part of the query is not used.
                    returnedLines = diamantDebitor.GetObjects(ExtractSelectData(currentQuery));
                }
                else if (currentQuery.ToUpper().Contains("CREDITOR") || currentQuery.ToUpper().Contains("KREDITOR"))
                {
                    var diamantCreditor = new Diamantcreditor();
                    diamantCreditor.Configuration = DiamantConfig.LoadConfig(configPath);
                    diamantCreditor.Log = this._log;

                    returnedLines = diamantCreditor.GetObjects(ExtractSelectData(currentQuery));
                }
                else if (currentQuery.ToUpper().Contains("BOOKINGKEY"))
                {
                    warnNoResult = false;

                    try
                    {
                        var bookingKey = new BookingKey(this._log, configPath);
                        // The booking key file goes into the directory named by the table's
                        // KeyFieldName setting; for example "C:\\out" gives
                        // "C:\\out\\Booking_Key.txt". A failure is logged as a warning and the
                        // method goes on.
                        bookingKey.SaveBookingKeys(string.Format("{0}\\Booking_Key.txt", this._table.KeyFieldName));
                    }
                    catch (Exception e)
                    {
                        this._log.Warn(e.Message);
                    }
                }

                if(returnedLines == null || returnedLines.Count == 0)
                {
                    if(warnNoResult)
                        this._log.WarnFormat("No diamant data found."); 
                }
                else
                {
                    foreach (var record in returnedLines)
                    {
                        var hash = 0;
                        var properties = record.GetProperties();
                        foreach (var p in properties)
                        {
                            // Empty property values are left out of the hash, so a value going
                            // from empty to empty never changes it. The combining works as in the
                            // ODBC path.
                            if (!string.IsNullOrEmpty(p.FieldValueString))
                                hash = hash * 31 + p.FieldValueString.GetHashCode();
                        }

                        // The cast requires the key property to hold a string; any other type
                        // throws, and the outer catch then ends the whole read.
                        var idField = (string)record.GetPropertyValue(this._table.KeyField.FieldName);

                        if (this.syncBase.Data == null)
                            this.syncBase.Data = new List<ShadowValues>();

                        if (this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault() == null || this._table.UpdateAlways)
                            AddToUpdateTable(record, idField, hash);
                        else
                        {
                            // Check change
                            // Change detected
                            var hashValue = this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault().HashValue;
                            if (hash != hashValue)
                            {
                                AddToUpdateTable(record, idField, hash);
                                amountUpdate++;
                            }
                        }

                        // Same limit check and trace as in GetOdbcData.
                        if (amount < amountCounter)
                        {
                            return;
                        }
                        amountCounter++;

                        amountRead++;
                    }
                }

                this._log.InfoFormat("Reading table {0} finished.", this._table.DocuvitaObjectName);

            }
            catch (Exception e)
            {
                // An exception stops the loop. Records queued before it stay in syncValues, and
                // DoWork still exports them. The finally block logs the counts either way.
                this._log.Warn(e);
            }
            finally
            {
                this._log.DebugFormat("Diamant: {0} records read, {1} records updated", amountRead, amountUpdate);
            }
        }

        /// <summary>
        /// Returns the text between SELECT and FROM, found case-insensitively. For "SELECT a,b FROM
        /// X" SELECT is at 0 and FROM at 11, so Substring(6, 5) gives " a,b " with its spaces. The
        /// length is FROM's position minus 6, which equals the span between the keywords when
        /// SELECT starts the query. If Substring throws, "*" is returned.
        /// </summary>
        protected internal string ExtractSelectData(string query)
        {
            var select = "*";

            try
            {
                select = query.Substring(query.ToUpper().IndexOf("SELECT") + "SELECT".Length,
                     query.ToUpper().IndexOf("FROM") - "SELECT".Length);
            }
            catch (Exception)
            {
            }

            return select;
        }

        /// <summary>
        /// The get diamant data.
        /// </summary>
        /// <param name="amount">
        /// The amount.
        /// </param>
        protected internal void GetDiamantCreditor(int amount)
        {
            // Reads every Diamant creditor with no column filter and queues the new or changed
            // ones in the same way as GetDiamantData.
            var amountRead = 0;
            var amountUpdate = 0;

            try
            {
                var configPath = this._table.ConnectionString;
                if (configPath.StartsWith("\\"))
                    configPath = AppDomain.CurrentDomain.BaseDirectory + configPath;
                else if (!configPath.Contains(":"))
                    configPath = AppDomain.CurrentDomain.BaseDirectory + configPath;

                if (!File.Exists(configPath))
                {
                    this._log.WarnFormat("Configuration file {0} not found.", configPath);
                    return;
                }

                // Here a non-empty SelectStatement is used as the output path for booking keys,
                // not as a query. A failure is logged and creditor reading continues.
                if (!string.IsNullOrEmpty(this._table.SelectStatement))
                {
                    try
                    {
                        var bookingKey = new BookingKey(this._log, configPath);
                        bookingKey.SaveBookingKeys(this._table.SelectStatement);
                    }
                    catch (Exception e)
                    {
                        this._log.Warn(e.Message);
                    }
                }

                var diamantCreditor = new Diamantcreditor();
                diamantCreditor.Configuration = DiamantConfig.LoadConfig(configPath);
                diamantCreditor.Log = this._log;

                var returnedCreditors = diamantCreditor.GetObjects();

                if(returnedCreditors == null || returnedCreditors.Count == 0)
                {
                    this._log.WarnFormat("No diamant creditors found."); 
                }
                else
                {
                    foreach (var creditor in returnedCreditors)
                    {
                        var hash = 0;
                        var properties = creditor.GetProperties();
                        foreach (var p in properties)
                        {
                            if (!string.IsNullOrEmpty(p.FieldValueString))
                                hash = hash * 31 + p.FieldValueString.GetHashCode();
                        }

                        // As in GetDiamantData, a key property that is not a string throws and
                        // ends the read through the outer catch.
                        var idField = (string)creditor.GetPropertyValue(this._table.KeyField.FieldName);

                        if (this.syncBase.Data == null)
                            this.syncBase.Data = new List<ShadowValues>();

                        if (this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault() == null || this._table.UpdateAlways)
                        {
                            // Create new
                            AddToUpdateTable(creditor, idField, hash);
                        }
                        else
                        {
                            // Check change
                            // Change detected
                            var hashValue = this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault().HashValue;
                            if (hash != hashValue)
                            {
                                AddToUpdateTable(creditor, idField, hash);
                                amountUpdate++;
                            }
                            else
                            {
                                // No change detected.
                            }
                        }

                        // Same limit check and trace as in GetOdbcData.
                        if (amount < amountCounter)
                        {
                            return;
                        }
                        amountCounter++;

                        amountRead++;
                    }
                }
                this._log.InfoFormat("Reading table {0} finished.", this._table.DocuvitaObjectName);

            }
            catch (Exception e)
            {
                this._log.Warn(e);
            }
            finally
            {
                this._log.DebugFormat("Diamant: {0} records read, {1} records updated", amountRead, amountUpdate);
            }
        }

        /// <summary>
        /// Runs the query, hashes every row and queues rows whose key is unknown to syncBase or
        /// whose hash has changed. A missing connection string or query only logs a warning, and
        /// failures are logged without being rethrown.
        /// </summary>
        protected internal void GetOdbcData(string query, int amount)
        {
            
            // Initialize query
            var currentQuery = query;
            
            if (string.IsNullOrEmpty(query))
                currentQuery = this._selectQuery; 

            // Check connection
            if (string.IsNullOrEmpty(this._connectionString))
            {
                this._log.WarnFormat("No connection string was entered.");
            }
            else if (string.IsNullOrEmpty(currentQuery))
            {
                this._log.WarnFormat("No query was entered.");
            }
            else
            {
                // Initialize reader
                OdbcDataReader reader = null;

                // Open connection
                using (var connection = new OdbcConnection(this._connectionString))
                {
                    var amountRead = 0;
                    var amountUpdate = 0;

                    var command = new OdbcCommand(currentQuery, connection);
                    // Resets the shared counter, so the amount limit counts only the rows of this
                    // read.
                    amountCounter = 0;
                    try
                    {
                        // Load values
                        this._log.Debug("Try to open database connection.");
                        connection.Open();
                        if (connection.State == System.Data.ConnectionState.Open)
                            this._log.Debug("Database connection opened.");
                        else
                        {
                            this._log.Warn("Could not open database connection.");
                            // Returning inside try still runs finally, which closes the connection
                            // and logs the counts.
                            return;
                        }

                        reader = command.ExecuteReader();

                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var hash = 0;
                                // Every column, including the key column, feeds the hash, so a
                                // change in any selected column marks the row as changed; DBNull
                                // values add their own hash like any other value.
                                for (var i = 0; i < reader.FieldCount; i++)
                                {
                                    hash = hash * 31 + reader[i].GetHashCode();
                                }

                                var idField = GetIdField(reader);

                                if (this.syncBase.Data == null)
                                    this.syncBase.Data = new List<ShadowValues>();

                                // In this reader new rows count in amountUpdate as well, unlike
                                // the Diamant and Exchange readers.
                                if (this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault() == null || this._table.UpdateAlways)
                                {
                                    AddToUpdateTable(reader, idField, hash);
                                    amountUpdate++;
                                }
                                else
                                {
                                    // Check change
                                    var oldHash = this.syncBase.Data.Where(x => x.ForeignKey == idField).FirstOrDefault().HashValue;
                                    if (hash != oldHash)
                                    {
                                        // Change detected
                                        AddToUpdateTable(reader, idField, hash);
                                        amountUpdate++;
                                    }
                                    else
                                    {
                                        // No change detected.
                                    }
                                }

                                // The row is already queued when this runs. With amount 2 the
                                // counter reads 0, 1 and 2 on the first three rows and none of
                                // them stops the loop. On the fourth row 2 < 3 is true and the
                                // read ends, so four rows are queued. The records queued so far
                                // are still exported by DoWork.
                                if (amount < amountCounter)
                                {
                                    this._log.Warn("You do not have enough licenses for this object type. Synchronization will be exit.");
                                    return;
                                }
                                amountCounter++;

                                amountRead++;
                            }
                        }
                        else
                        {
                            this._log.WarnFormat("No rows found. Statement: {0}", currentQuery);
                        }

                        this._log.InfoFormat("Reading table {0} finished.", this._table.DocuvitaObjectName);

                        // The reader is closed before the connection; the finally block repeats
                        // the close only if the connection is still open.
                        reader.Close();


                        // Close connection
                        if (connection.State == System.Data.ConnectionState.Open)
                        {
                            this._log.Debug("Close database connection.");
                            connection.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        this._log.Error(e);
                    }
                    finally
                    {
                        // Close connection
                        if (connection.State == System.Data.ConnectionState.Open)
                        {
                            this._log.Debug("Close database connection.");
                            connection.Close();
                        }

                        this._log.DebugFormat("ODB Data: {0} records read, {1} records updated", amountRead, amountUpdate);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the hash that AddToUpdateTable put under "NewHash" for the given key. It updates
        /// the existing entry's HashValue or adds a new ShadowValues entry. It relies on
        /// syncBase.Data being non-null, which the readers ensure before queuing.
        /// </summary>
        private void UpdateSyncBase(Dictionary<string, string> updateValues, string keyValue)
        {
            if (this.syncBase.Data.Where(x => x.ForeignKey == keyValue).FirstOrDefault() != null)
                this.syncBase.Data.Where(x => x.ForeignKey == keyValue).First().HashValue = Convert.ToInt32(updateValues.Where(x => x.Key == "NewHash").First().Value);
            else
                this.syncBase.Data.Add(new ShadowValues(keyValue, Convert.ToInt32(updateValues.Where(x => x.Key == "NewHash").First().Value)));
        }

        /// <summary>
        /// The write export data from the database.
        /// </summary>
        /// <param name="outputPath">
        /// The output path.
        /// </param>
        private void WriteExportData(string outputPath)
        {
            this._log.InfoFormat("Start writing export file(s).");

            // Collects one tab-separated line per record; used only in txt mode.
            var plainFileContent = new StringBuilder();

            foreach (var updateValues in this.syncValues)
            {
                try
                {
                    // Valid for filenames: http://msdn.microsoft.com/en-us/library/windows/desktop/aa365247%28v=vs.85%29.aspx
                    var cleanKey = updateValues.Key.Replace("\\", string.Empty);
                    // Only backslashes and slashes are stripped from the key before it goes into
                    // the file name.
                    cleanKey = cleanKey.Replace("/", string.Empty);
                    // For example tableCounter 2, object "Customer" and key "A/1" give
                    // "2_Customer_A1".
                    var filename = string.Format("{0}_{1}_{2}", this.tableCounter, this._table.DocuvitaObjectName, cleanKey);
                    
                    // A new Guid per record, so each run writes a new file instead of replacing
                    // the one for the same key.
                    if (_table.UseGuidForFilename)
                        filename = Guid.NewGuid().ToString();

                    // Create content
                    if (this._table.ExportFile == ExportMode.dvimport)
                        this.WriteDvImportFile(updateValues.Value, outputPath, filename);

                    if (this._table.ExportFile == ExportMode.xml)
                        this.WriteXmlFile(updateValues.Value, outputPath, filename);

                    if (this._table.ExportFile == ExportMode.txt)
                        plainFileContent.AppendLine(this.CreateLine(updateValues.Value));
                }
                catch (Exception e)
                {
                    this._log.DebugFormat("Error on autoprofiler import file at Keyvalue {0}.", updateValues.Key);
                    this._log.ErrorFormat("{0}.{1}", e, e.InnerException);
                    // Its hash is not stored, so the record is exported again on the next run.
                    continue;
                }

                // Hashes are stored only for dvimport and xml records. In txt mode nothing reaches
                // UpdateSyncBase, and each pass rewrites the text file with all lines gathered so
                // far.
                if (this._table.ExportFile != ExportMode.txt)
                    this.UpdateSyncBase(updateValues.Value, updateValues.Key);
                else
                {
                    var exportfile = string.Format("{0}\\{1}.txt", outputPath, this._table.DocuvitaObjectName);
                    File.WriteAllText(exportfile, plainFileContent.ToString());
                }
            }

            // Writes the complete text file once more; if every record failed, the file is written
            // empty.
            if (this._table.ExportFile == ExportMode.txt)
            {
                var exportfile = string.Format("{0}\\{1}.txt", outputPath, this._table.DocuvitaObjectName);
                File.WriteAllText(exportfile, plainFileContent.ToString());
            }

            this._log.InfoFormat("End writing export file(s).");
        }

        /// <summary>
        /// The write dv import file.
        /// </summary>
        /// <param name="dataWrite">
        /// The data write.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="filename">
        /// The filename.
        /// </param>
        private void WriteDvImportFile(Dictionary<string, string> dataWrite, string path, string filename)
        {
            // Builds a document of the form import > data > object, with one attribute per field
            // and a Type attribute holding the object name, and saves it as filename.dvimport
            // under path.
            var xmlDoc = new XmlDocument();
            var declaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            XmlNode root;
            XmlNode data;
            XmlNode objectNode;
            XmlAttribute firstAttribute = null;

            root = xmlDoc.CreateElement("import");
            xmlDoc.AppendChild(root);
            xmlDoc.InsertBefore(declaration, root);

            data = xmlDoc.CreateElement("data");
            root.AppendChild(data);

            objectNode = xmlDoc.CreateElement("object");
            // The internal "NewHash" entry is never written to the file.
            foreach (var kvp in dataWrite)
            {
                if (kvp.Key != "NewHash")
                {
                    // firstAttribute marks whether any attribute has been added yet. It decides below
                    // whether the Type attribute is written or a warning is logged.
                    if (firstAttribute != null)
                    {
                        var attribute = xmlDoc.CreateAttribute(kvp.Key);
                        attribute.InnerText = kvp.Value;
                        objectNode.Attributes.Append(attribute);
                    }
                    else
                    {
                        firstAttribute = xmlDoc.CreateAttribute(kvp.Key);
                        firstAttribute.InnerText = kvp.Value;
                        objectNode.Attributes.Append(firstAttribute);
                    }
                }
            }
            
            // Type is appended last. XmlAttributeCollection.Append replaces an attribute of the
            // same name, so a field named Type would be overwritten by the object name.
            if (firstAttribute != null)
            {
                var attribute = xmlDoc.CreateAttribute("Type");
                attribute.InnerText = this._table.DocuvitaObjectName;
                objectNode.Attributes.Append(attribute);
            }
            else
            {
                this._log.WarnFormat("No values for dvimport file found.");
            }

            data.AppendChild(objectNode);

            // A missing path falls back to an Autoprofiler folder at the root of the current
            // drive.
            if (string.IsNullOrEmpty(path))
            {
                path = "\\Autoprofiler";
                this._log.DebugFormat("No output path for dvimport files is given. Use default path {0}.", path);
            }

            if (!Directory.Exists(path))
            {
                this._log.DebugFormat("Output path {0} for dvimport files not exist. It will create.", path);
                Directory.CreateDirectory(path);
            }

            // For example path "C:\\out" and filename "2_Customer_A1" give
            // "C:\\out\\2_Customer_A1.dvimport"; Save overwrites an existing file of that name.
            var dvimportFile = string.Format("{0}\\{1}.dvimport", path, filename);
            this._log.DebugFormat("Save dvimportFile {0}.", dvimportFile);
            xmlDoc.Save(dvimportFile);
        }

        /// <summary>
        ///  Create a line with all content splitted by seperator.
        /// </summary>
        /// <param name="dataWrite">
        /// The data write.
        /// </param>
        /// <returns>
        /// the line.
        /// </returns>
        private string CreateLine(Dictionary<string, string> dataWrite)
        {
            // Joins the values in the dictionary's enumeration order, skipping "NewHash". For
            // example Name "A", City "B" and NewHash "5" give "A\tB". While the line is still
            // empty, the next value replaces it with no tab, so {"a": "", "b": "x"} gives "x".
            var line = "";
            foreach (var key in dataWrite.Keys)
            {
                if (key == "NewHash")
                    continue;
                if (string.IsNullOrEmpty(line))
                    line = dataWrite[key];
                else
                    line = line + "\t" + dataWrite[key];
            }

            return line;
        }

        /// <summary>
        /// The write xml file.
        /// </summary>
        /// <param name="dataWrite">
        /// The data write.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="filename">
        /// The filename.
        /// </param>
        private void WriteXmlFile(Dictionary<string, string> dataWrite, string path, string filename)
        {
            // Builds a Root element with one child element per field, named after the field and
            // holding its value. The result is saved as filename.xml under path, with the same
            // default-path and directory-creation rules as WriteDvImportFile.
            var xmlDoc = new XmlDocument();
            var declaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            XmlNode root;
            XmlNode data;

            root = xmlDoc.CreateElement("Root");
            xmlDoc.AppendChild(root);
            xmlDoc.InsertBefore(declaration, root);

            foreach (var kvp in dataWrite)
            {
                if (kvp.Key != "NewHash")
                {
                    data = xmlDoc.CreateElement(kvp.Key);
                    data.InnerText = kvp.Value;
                    root.AppendChild(data);
                }
            }

            if (string.IsNullOrEmpty(path))
            {
                path = "\\Autoprofiler";
                this._log.DebugFormat("No output path for xml files is given. Use default path {0}.", path);
            }

            if (!Directory.Exists(path))
            {
                this._log.DebugFormat("Output path {0} for dvimport files not exist. It will create.", path);
                Directory.CreateDirectory(path);
            }

            var xmlFile = string.Format("{0}\\{1}.xml", path, filename);
            this._log.DebugFormat("Save xml file {0}.", xmlFile);
            xmlDoc.Save(xmlFile);
        }

        /// <summary>
        /// The get the value of key idfeild of keyvalue.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <returns>
        /// The <see cref="string"/> value of keyfield
        /// </returns>
        private string GetIdField(OdbcDataReader reader)
        {
            // A DBNull key becomes an empty string; a key column missing from the result set makes
            // the indexer throw, which the calling reader logs before it stops.
            return reader[this._table.KeyField.FieldName].ToString();
        }

        /// <summary>
        /// The add values to the updatetable.
        /// </summary>
        /// <param name="reader">
        /// The reader.
        /// </param>
        /// <param name="keyValue">
        /// The key value.
        /// </param>
        /// <param name="newHash">
        /// The new Hash.
        /// </param>
        private void AddToUpdateTable(OdbcDataReader reader, string keyValue, int newHash)
        {
            // Builds the export values for one row. Each configured field names one or more
            // comma-separated columns, whose values are put into the field's format string. The
            // result is stored in syncValues under the record key, together with the new hash.
            try
            {
                var columnName = string.Empty;
                var update = new Dictionary<string, string>();

                // Create content
                foreach (var field in this._table.Fields)
                {
                    try
                    {
                        // For example Display "FirstName, LastName" splits into "FirstName" and "
                        // LastName"; the space is trimmed below.
                        var fields = field.Display.Split(',');
                        var columnValues = new string[fields.Length];
                        var i = 0;
                        foreach (var f in fields)
                        {
                            columnName = f;
                            // Together the three checks remove leading and trailing spaces from
                            // the column name, the same result as Trim(' ').
                            if (columnName.StartsWith(" ") && columnName.EndsWith(" "))
                            {
                                columnName = columnName.TrimStart(' ');
                                columnName = columnName.TrimEnd(' ');
                            }

                            if (columnName.StartsWith(" "))
                                columnName = columnName.TrimStart(' ');

                            if (columnName.EndsWith(" "))
                                columnName = columnName.TrimEnd(' ');

                            // DBNull values become empty strings here.
                            columnValues[i] = reader[columnName].ToString();
                            i++;
                        }

                        // The values fill the numbered placeholders of the format; for example
                        // Format "{0} {1}" with "Ann" and "Lee" gives "Ann Lee".
                        var formatedField = string.Format(field.Format, columnValues);

                        update.Add(field.Fieldname, formatedField);
                    }
                    catch (Exception e)
                    {
                        // A failing field, such as a missing column, a bad format or a repeated
                        // Fieldname, is logged and left out, and the other fields are still
                        // written.
                        this._log.Error("Error on get fieldvalue for field " + e.Message);
                    }

                }

                // add hash
                update.Add("NewHash", Convert.ToString(newHash));

                // A key already in syncValues, or a field named "NewHash", makes Add throw; the
                // catch below logs a warning and the record is not queued.
                this.syncValues.Add(keyValue, update);

            }
            catch (Exception e)
            {
                this._log.WarnFormat("{0} at {1}", e.Message, keyValue);
            }
        }

        /// <summary>
        /// The add values to the updatetable.
        /// </summary>
        /// <param name="record">
        /// The reader.
        /// </param>
        /// <param name="keyValue">
        /// The key value.
        /// </param>
        /// <param name="newHash">
        /// The new Hash.
        /// </param>
        private void AddToUpdateTable(XdvObject record, string keyValue, int newHash)
        {
            // Same as the ODBC overload, but the column values are read as properties of the
            // Diamant or Exchange object.
            try
            {
                var columnName = string.Empty;
                var update = new Dictionary<string, string>();

                // Create content
                foreach (var field in this._table.Fields)
                {
                    try
                    {
                        var fields = field.Display.Split(',');
                        var columnValues = new string[fields.Length];
                        var i = 0;
                        foreach (var f in fields)
                        {
                            columnName = f;
                            if (columnName.StartsWith(" ") && columnName.EndsWith(" "))
                            {
                                columnName = columnName.TrimStart(' ');
                                columnName = columnName.TrimEnd(' ');
                            }

                            if (columnName.StartsWith(" "))
                                columnName = columnName.TrimStart(' ');

                            if (columnName.EndsWith(" "))
                                columnName = columnName.TrimEnd(' ');

                            // Convert.ToString turns a null property value into an empty string.
                            columnValues[i] = Convert.ToString(record.GetPropertyValue(columnName));

                            i++;
                        }

                        var formatedField = string.Format(field.Format, columnValues);

                        update.Add(field.Fieldname, formatedField);
                    }
                    catch (Exception e)
                    {
                        // A failing field is logged and left out, and the other fields are still
                        // written.
                        this._log.Error(e.Message);
                    }

                }

                // add hash
                update.Add("NewHash", Convert.ToString(newHash));

                // As in the ODBC overload, a repeated key makes Add throw and the record is
                // dropped with a warning.
                this.syncValues.Add(keyValue, update);

            }
            catch (Exception e)
            {
                this._log.WarnFormat("{0} at {1}", e.Message, keyValue);
            }
        }
    }
}
