/*
 * Opens and caches one database connection wrapper per instance for the messaging code. The data
 * source key comes from the caller, the session's DBServerName or the DBSourceKey app setting.
 * Each GetDataConfigObject overload builds the DataLib only on its first call and afterwards
 * returns the same object, whatever arguments later calls pass. The parameterless overload can
 * also hook a handler that records the logged-in user's SQL session ID through the common bridge.
 * DisposeDataConfigObject closes and clears the cached object, so callers pair each get with a
 * dispose, and the next get opens a new connection.
 */
using System;
using Bralerio.Shared.DataAccess;
using System.Configuration;
using System.Web;

namespace Bralerio.AppServices.Messaging
{
    /// <summary>
    /// Adds nothing to CommonDataConfig; Mail creates one for each settings lookup and disposes it
    /// in a finally block.
    /// </summary>
    internal class CreateDataConfig : CommonDataConfig
    {
    }
    /// <summary>
    /// Provides the database connection object.
    /// </summary>
    internal class CommonDataConfig
    {
        #region Private variables
        /// <summary>
        /// When true, the parameterless GetDataConfigObject subscribes dataLib_connected before
        /// opening; the other two overloads do not read this flag.
        /// </summary>
        private bool handleConnectionEvent = true;
        /// <summary>
        /// Gates the begin-connection and close-connection rows that the get and dispose methods
        /// write through SaveLog.
        /// </summary>
        private bool logConnection = false;

        /// <summary>
        /// Cached connection wrapper: null until the first GetDataConfigObject call, and null again
        /// after DisposeDataConfigObject.
        /// </summary>
        private Bralerio.Shared.DataAccess.DataLib dataLib = null;
        #endregion

        internal CommonDataConfig()
        {
        }

        #region Publis Properties
        internal bool HandleConnectionEvent
        {
            get
            {
                return handleConnectionEvent;
            }
            set
            {
                handleConnectionEvent = value;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Reads HttpContext.Current.Session directly, so it needs a request with session state.
        /// The key is the session DBServerName when present, else the DBSourceKey app setting, and
        /// a session DBInUse value, when present, sets the database.
        /// </summary>
        internal Bralerio.Shared.DataAccess.DataLib GetDataConfigObject()
        {
            if (dataLib == null)
            {
                string dataSourceKey = "";
                if ((HttpContext.Current.Session["DBServerName"]) != null)
                {
                    dataSourceKey = Convert.ToString(HttpContext.Current.Session["DBServerName"]);
                }
                else
                {
                    dataSourceKey = System.Configuration.ConfigurationManager.AppSettings["DBSourceKey"];
                }
                dataLib = new Bralerio.Shared.DataAccess.DataLib(dataSourceKey,
                                                                        ConfigurationSettings.AppSettings["ConfigFilePath"]);

                object dbSessionInUse = HttpContext.Current.Session["DBInUse"];
                if (dbSessionInUse != null)
                {
                    dataLib.DBInUse = Convert.ToString(dbSessionInUse);
                }

                // The handler is attached before GetConnection is called, so it is already in
                // place for this first connect.
                if (handleConnectionEvent)
                {
                    dataLib.connected += new Bralerio.Shared.DataAccess.Connected(dataLib_connected);
                }
                dataLib.GetConnection();

                if (logConnection)
                {
                    System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                    // Frame 0 is this method and frame 1 is its caller, so the log row names the
                    // method that asked for the connection.
                    int frameNumber = 1;
                    System.Diagnostics.StackFrame sf = st.GetFrame(frameNumber);
                    string callerName = sf.GetMethod().Name;

                    SaveLog(dataLib, callerName, (int)Bralerio.AppServices.Messaging.EnumDatatype.DBLogMode.BeginConnection);
                }
            }

            return dataLib;
        }

        /// <param name="dbName"></param>
        /// <returns></returns>
        internal Bralerio.Shared.DataAccess.DataLib GetDataConfigObject(string dbName)
        {
            // Uses the same key lookup as the parameterless overload, but dbName sets the database
            // and no connected handler is attached; once an object is cached, dbName is ignored.
            if (dataLib == null)
            {
                string dataSourceKey = "";
                if ((HttpContext.Current.Session["DBServerName"]) != null)
                {
                    dataSourceKey = Convert.ToString(HttpContext.Current.Session["DBServerName"]);
                }
                else
                {
                    dataSourceKey = System.Configuration.ConfigurationManager.AppSettings["DBSourceKey"];
                }
                dataLib = new Bralerio.Shared.DataAccess.DataLib(dataSourceKey,
                                                                        ConfigurationSettings.AppSettings["ConfigFilePath"]);

                // Unlike the parameterless overload, this one does not consult the session DBInUse
                // value.
                dataLib.DBInUse = dbName;

                dataLib.GetConnection();

                if (logConnection)
                {
                    System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                    int frameNumber = 1;
                    System.Diagnostics.StackFrame sf = st.GetFrame(frameNumber);
                    string callerName = sf.GetMethod().Name;

                    SaveLog(dataLib, callerName, (int)Bralerio.AppServices.Messaging.EnumDatatype.DBLogMode.BeginConnection);
                }
            }

            return dataLib;
        }

        /// <summary>
        /// This method returns datalib object.
        /// </summary>
        /// <param name="dbName">database name</param>
        /// <param name="dbKey">database key</param>
        /// <returns></returns>
        internal Bralerio.Shared.DataAccess.DataLib GetDataConfigObject(string dbName, string dbKey)
        {
            // An explicit dbKey skips every session lookup. A null or empty dbKey falls back to
            // the session DBServerName, then to the DBSourceKey app setting. Example: dbKey ""
            // with a null session uses the app setting value.
            if (dataLib == null)
            {
                if (dbKey == null || dbKey == "")
                {
                    // Session is null when the request has no session state, and any exception
                    // while reading it also falls back to the app setting.
                    if (HttpContext.Current.Session != null)
                    {
                        try
                        {
                            if ((HttpContext.Current.Session["DBServerName"]) != null)
                                dbKey = Convert.ToString(HttpContext.Current.Session["DBServerName"]);
                            else
                                dbKey = System.Configuration.ConfigurationManager.AppSettings["DBSourceKey"];
                        }
                        catch (Exception)
                        {
                            dbKey = System.Configuration.ConfigurationManager.AppSettings["DBSourceKey"];
                        }
                    }
                    else
                        dbKey = System.Configuration.ConfigurationManager.AppSettings["DBSourceKey"];
                }
                dataLib = new Bralerio.Shared.DataAccess.DataLib(dbKey, System.Configuration.ConfigurationManager.AppSettings["ConfigFilePath"]);
                dataLib.DBInUse = dbName;
                // DataSourceKey is also set explicitly, recording the key that was actually chosen
                // after the fallbacks.
                dataLib.DataSourceKey = dbKey;
                dataLib.GetConnection();

                if (logConnection)
                {
                    System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                    int frameNumber = 1;
                    System.Diagnostics.StackFrame sf = st.GetFrame(frameNumber);
                    string callerName = sf.GetMethod().Name;

                    SaveLog(dataLib, callerName, (int)Bralerio.AppServices.Messaging.EnumDatatype.DBLogMode.BeginConnection);
                }
            }

            return dataLib;
        }
        #endregion
        #region Event for handling SqlConnection
        /// <summary>
        /// Event fired after DB connection object creation.
        /// </summary>
        /// <param name="sender"></param>
        private void dataLib_connected(object sender)
        {
            // Convert.ToInt32 turns a missing LoginUserSessionID into 0, so no update is made
            // without a logged-in session; the bridge reuses the DataLib passed as sender.
            Bralerio.AppServices.BridgeFactory.VMGold.CommonLibBridgeFactory dataFactory = null;
            Bralerio.AppServices.IBridge.VMGold.ICommonLibBridge CBObj = null;
            int sqlSessionID = 0;
            try
            {
                sqlSessionID = Convert.ToInt32(HttpContext.Current.Session["LoginUserSessionID"]);
                if (sqlSessionID > 0)
                {
                    dataFactory = new Bralerio.AppServices.BridgeFactory.VMGold.CommonLibBridgeFactory((Bralerio.Shared.DataAccess.DataLib)sender);
                    CBObj = dataFactory.GetCommonLibBridge();
                    CBObj.UpdateActiveUserSQLSessionID(sqlSessionID);
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region DIPOSE
        /// <summary>
        /// The close is logged before closing, so SaveLog can still use the open connection.
        /// Clearing the field makes the next GetDataConfigObject build a fresh DataLib. With
        /// nothing cached, both SaveLog and Close are skipped.
        /// </summary>
        internal void DisposeDataConfigObject()
        {
            if (logConnection)
            {
                System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                int frameNumber = 1;
                System.Diagnostics.StackFrame sf = st.GetFrame(frameNumber);
                string callerName = sf.GetMethod().Name;

                SaveLog(dataLib, callerName, (int)Bralerio.AppServices.Messaging.EnumDatatype.DBLogMode.CloseConnection);
            }

            if (dataLib != null)
            {
                dataLib.Close();
            }

            dataLib = null;
        }
        /// <summary>
        /// Connection logger - save DB connection logs to the tables
        /// </summary>
        /// <param name="dataLib"></param>
        /// <param name="callerName"></param>
        /// <param name="type"></param>
        private void SaveLog(Bralerio.Shared.DataAccess.DataLib dataLib, string callerName, int type)
        {
            // Any failure, such as a missing request or a database error, is swallowed, so logging
            // never changes the outcome of the get or the dispose.
            try
            {
                if (dataLib != null)
                {
                    string callerFileName = callerName + System.Web.HttpContext.Current.Request.Url.AbsolutePath;
                    // Single quotes in the caller text are doubled before the text is placed in
                    // the stored procedure call; type is the DBLogMode value as an int.
                    dataLib.ExecuteNonQuery(System.Data.CommandType.Text, "spConnectionLogSave '" + callerFileName.Replace("'", "''") + "'," + type.ToString());
                }
            }
            catch { }
        }
        #endregion
    }
}
