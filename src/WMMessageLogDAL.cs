/*
 * Persists the message log through stored procedures in the database that a DataLib from
 * CreateDataConfig points at. SaveLog writes in two steps: first the message text as a detail row,
 * then the log row that references it, and it returns the new LogID. UpdateLog later sends the
 * final status for that LogID to the same log procedure, and GetMessageLog reads rows back by
 * type. Each method gets its own data config, chosen by DbInUse and dbKey, and disposes it in
 * finally. statusResponse carries the balance result of the latest SaveLog to the caller.
 */
using Bralerio.Shared.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Bralerio.AppServices.Messaging
{
    public class WMMessageLogDAL : IWMMessageLog
    {
        #region Private Variables 

        /// <summary>
        /// Starts as SUCCESS and is overwritten only by a SaveLog that reaches the log procedure,
        /// so a SaveLog skipped for blank text leaves the previous value.
        /// </summary>
        private string statusResponse = "SUCCESS";

        #endregion

        #region Public Properties

        /// <summary>
        /// Internal, so only code in the same assembly, such as WMMessageLibDAL, reads or sets it.
        /// </summary>
        internal string StatusResponse
        {
            get { return statusResponse; }
            set { statusResponse = value; }

        }

        #endregion


        #region Methods

        /// <summary>
        /// Returns the new LogID, or 0 when the message text is null, empty or whitespace; in that
        /// case no procedure is called.
        /// </summary>
        public int SaveLog(WMMessageLogInfo wmMessageLogInfo)
        {
            IDbDataParameter[] parameters = null;
            DataLib objDataLib = null;
            string sqlFetchExp = null;
            int logID = 0;
            int messLogDetailID = 0;
            CreateDataConfig objCreateDataConfig = null;

            try
            {
                objCreateDataConfig = new CreateDataConfig();
                // A null DbInUse uses the default configuration; any other value, including an
                // empty string, selects that database with dbKey.
                if (wmMessageLogInfo.DbInUse == null)
                    objDataLib = objCreateDataConfig.GetDataConfigObject();
                else
                    objDataLib = objCreateDataConfig.GetDataConfigObject(wmMessageLogInfo.DbInUse, wmMessageLogInfo.dbKey);


                if (!string.IsNullOrWhiteSpace(wmMessageLogInfo.Message))
                {
                    parameters = new SqlParameter[2];
                    parameters[0] = new SqlParameter("@MessageText", SqlDbType.VarChar);
                    parameters[0].Value = wmMessageLogInfo.Message;


                    parameters[1] = new SqlParameter("@MessLogDetailID", SqlDbType.Int);
                    // InputOutput so the procedure can return the new detail ID; a DBNull result
                    // leaves messLogDetailID at 0, and that 0 is passed to the log row.
                    parameters[1].Direction = ParameterDirection.InputOutput;

                    // The procedure is qualified with the configured database and the dbo schema:
                    // DBInUse "MsgDb" gives "MsgDb.dbo.spSaveMessageLogDetail".
                    sqlFetchExp = objDataLib.DBInUse + ".dbo" + ".spSaveMessageLogDetail" + " ";


                    objDataLib.ExecuteNonQuery(CommandType.StoredProcedure, sqlFetchExp, parameters);

                    if (parameters[1].Value != DBNull.Value)
                    {
                        messLogDetailID = Convert.ToInt32(parameters[1].Value);
                    }

                    // The 18 log parameters are bound by name. LogID and IsSOTSAvailable are sent
                    // as 0 and 1 and read back, and StatusResp is sent empty because no send has
                    // happened yet.
                    parameters = new SqlParameter[18];

                    parameters[0] = new SqlParameter("@MessLogDetailID", SqlDbType.Int);
                    parameters[1] = new SqlParameter("@GrouID", SqlDbType.Int);
                    parameters[2] = new SqlParameter("@MembID", SqlDbType.Int);
                    // Subject is declared with 100 characters and SendTo with 200; an input value
                    // longer than a SqlParameter's fixed Size is truncated to it.
                    parameters[3] = new SqlParameter("@Subject", SqlDbType.VarChar, 100);
                    parameters[4] = new SqlParameter("@SendTo", SqlDbType.VarChar, 200);
                    parameters[5] = new SqlParameter("@SendFrom", SqlDbType.VarChar, 100);
                    parameters[6] = new SqlParameter("@Type", SqlDbType.Char, 1);
                    parameters[7] = new SqlParameter("@StatusFlag", SqlDbType.Char, 1);
                    parameters[8] = new SqlParameter("@StatusResp", SqlDbType.VarChar, 200);
                    parameters[9] = new SqlParameter("@LogID", SqlDbType.Int);
                    parameters[9].Direction = ParameterDirection.InputOutput;
                    parameters[10] = new SqlParameter("@MessSource", SqlDbType.VarChar, 20);
                    parameters[11] = new SqlParameter("@KeyID", SqlDbType.Int);
                    parameters[12] = new SqlParameter("@DebitSOTS", SqlDbType.Bit);
                    parameters[13] = new SqlParameter("@SendToIOS", SqlDbType.VarChar, 200);
                    parameters[14] = new SqlParameter("@EmailServerType", SqlDbType.TinyInt);
                    parameters[15] = new SqlParameter("@CC", SqlDbType.VarChar, 100);
                    parameters[16] = new SqlParameter("@Bcc", SqlDbType.VarChar, 100);
                    parameters[17] = new SqlParameter("@IsSOTSAvailable", SqlDbType.Bit);
                    parameters[17].Direction = ParameterDirection.InputOutput;

                    parameters[0].Value = messLogDetailID;
                    parameters[1].Value = wmMessageLogInfo.GrouID;
                    parameters[2].Value = wmMessageLogInfo.MembID;
                    parameters[3].Value = wmMessageLogInfo.Subject;
                    parameters[4].Value = wmMessageLogInfo.To;
                    parameters[5].Value = wmMessageLogInfo.From;
                    parameters[6].Value = wmMessageLogInfo.Type;
                    parameters[7].Value = wmMessageLogInfo.StatusFlag;
                    parameters[8].Value = "";
                    parameters[9].Value = 0;
                    parameters[10].Value = wmMessageLogInfo.MessageSource;
                    parameters[11].Value = wmMessageLogInfo.KeyID;
                    // The Bit parameter gets 1 or 0; no caller in WMMessageLibDAL sets DebitSOTS,
                    // so those calls send 0.
                    parameters[12].Value = wmMessageLogInfo.DebitSOTS ? 1 : 0;
                    parameters[13].Value = wmMessageLogInfo.ToIOS;
                    parameters[14].Value = wmMessageLogInfo.EmailServerType;
                    parameters[15].Value = wmMessageLogInfo.Cc;
                    parameters[16].Value = wmMessageLogInfo.Bcc;
                    parameters[17].Value = 1;




                    sqlFetchExp = objDataLib.DBInUse + ".dbo" + ".spSaveMessageLog" + " ";

                    objDataLib.ExecuteNonQuery(CommandType.StoredProcedure, sqlFetchExp, parameters);

                    // DBNull leaves logID at 0, which callers treat as no row to update.
                    if (parameters[9].Value != DBNull.Value)
                    {
                        logID = Convert.ToInt32(parameters[9].Value);
                    }

                    // A returned 0 means the balance is exhausted. The LogID is still returned,
                    // and SendSMS uses this status to skip the send and flag the row F.
                    if (Convert.ToInt16(parameters[17].Value) == 0)
                    {
                        statusResponse = "SOTS balance is exausted";
                    }
                    else
                    {
                        statusResponse = "SUCCESS";
                    }


                }
                return logID;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Disposal runs even when a procedure throws, so the data config is released on
                // every path.
                if (objCreateDataConfig != null)
                {
                    objCreateDataConfig.DisposeDataConfigObject();
                }
            }
        }

        /// <summary>
        /// Writes the final state of an existing row by passing its LogID, with MessLogDetailID 0,
        /// to spSaveMessageLog, the procedure SaveLog also uses. The message text, source, key ID
        /// and server type are not sent, while EmailSenderName is.
        /// </summary>
        public void UpdateLog(WMMessageLogInfo wmMessageLogInfo)
        {

            IDbDataParameter[] parameters = null;
            DataLib objDataLib = null;
            string sqlFetchExp = null;
            CreateDataConfig objCreateDataConfig = null;

            try
            {
                objCreateDataConfig = new CreateDataConfig();
                if (wmMessageLogInfo.DbInUse == null)
                    objDataLib = objCreateDataConfig.GetDataConfigObject();
                else
                    objDataLib = objCreateDataConfig.GetDataConfigObject(wmMessageLogInfo.DbInUse, wmMessageLogInfo.dbKey);

                parameters = new SqlParameter[14];

                parameters[0] = new SqlParameter("@MessLogDetailID", SqlDbType.Int);
                parameters[1] = new SqlParameter("@GrouID", SqlDbType.Int);
                parameters[2] = new SqlParameter("@MembID", SqlDbType.Int);
                parameters[3] = new SqlParameter("@Subject", SqlDbType.VarChar, 100);
                parameters[4] = new SqlParameter("@SendTo", SqlDbType.VarChar, 100);
                parameters[5] = new SqlParameter("@SendFrom", SqlDbType.VarChar, 100);
                parameters[6] = new SqlParameter("@Type", SqlDbType.Char, 1);
                parameters[7] = new SqlParameter("@StatusFlag", SqlDbType.Char, 1);
                parameters[8] = new SqlParameter("@StatusResp", SqlDbType.VarChar, 200);
                parameters[9] = new SqlParameter("@LogID", SqlDbType.Int);
                parameters[9].Direction = ParameterDirection.InputOutput;
                parameters[10] = new SqlParameter("@SendToIOS", SqlDbType.VarChar, 100);
                parameters[11] = new SqlParameter("@CC", SqlDbType.VarChar, 100);
                parameters[12] = new SqlParameter("@Bcc", SqlDbType.VarChar, 100);
                parameters[13] = new SqlParameter("@EmailSenderName", SqlDbType.VarChar, 100);


                parameters[0].Value = 0;
                parameters[1].Value = wmMessageLogInfo.GrouID;
                parameters[2].Value = wmMessageLogInfo.MembID;
                parameters[3].Value = wmMessageLogInfo.Subject;
                parameters[4].Value = wmMessageLogInfo.To;
                parameters[5].Value = wmMessageLogInfo.From;
                parameters[6].Value = wmMessageLogInfo.Type;
                parameters[7].Value = wmMessageLogInfo.StatusFlag;
                parameters[8].Value = wmMessageLogInfo.StatusResp;
                // The row is identified by the LogID SaveLog returned; the senders call UpdateLog
                // only when it is non-zero.
                parameters[9].Value = wmMessageLogInfo.LogID;
                parameters[10].Value = wmMessageLogInfo.ToIOS;
                parameters[11].Value = wmMessageLogInfo.Cc;
                parameters[12].Value = wmMessageLogInfo.Bcc;
                parameters[13].Value = wmMessageLogInfo.EmailSenderName;

                sqlFetchExp = objDataLib.DBInUse + ".dbo" + ".spSaveMessageLog" + " ";
                objDataLib.ExecuteNonQuery(CommandType.StoredProcedure, sqlFetchExp, parameters);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (objCreateDataConfig != null)
                {
                    objCreateDataConfig.DisposeDataConfigObject();
                }
            }

        }

        /// <summary>
        /// Reads log rows of one type from the default database only, whatever DbInUse the rows
        /// were written with. Returns null, not an empty list, when the first result table has no
        /// rows.
        /// </summary>
        public List<WMMessageLogInfo> GetMessageLog(string messageType)
        {
            IDbDataParameter[] parameters = null;
            DataLib objDataLib = null;
            string sqlFetchExp = null;
            CreateDataConfig objCreateDataConfig = null;
            DataTable loMessageLogTable = null;
            List<WMMessageLogInfo> logList = null;
            WMMessageLogInfo objWMMessageLogInfo = null;

            try
            {
                objCreateDataConfig = new CreateDataConfig();
                objDataLib = objCreateDataConfig.GetDataConfigObject();

                parameters = new SqlParameter[1];
                // The shown callers use one-letter type codes (M, S, N), within the two characters
                // allowed.
                parameters[0] = new SqlParameter("@MsgType", SqlDbType.VarChar, 2);
                parameters[0].Value = messageType;


                sqlFetchExp = objDataLib.DBInUse + ".dbo" + ".spGetMessageLog" + " ";
                // Only the first table of the result is used; a result with no tables throws here.
                loMessageLogTable = objDataLib.ExecuteDataset(CommandType.StoredProcedure, sqlFetchExp, parameters).Tables[0];

                if (loMessageLogTable != null)
                {
                    if (loMessageLogTable.Rows.Count > 0)
                    {
                        logList = new List<WMMessageLogInfo>();

                        foreach (DataRow dr in loMessageLogTable.Rows)
                        {
                            objWMMessageLogInfo = new WMMessageLogInfo();

                            // A null integer column makes Convert.ToInt32 throw, while a null text
                            // column becomes an empty string through Convert.ToString.
                            objWMMessageLogInfo.GrouID = Convert.ToInt32(dr["GrouID"]);
                            objWMMessageLogInfo.MembID = Convert.ToInt32(dr["MembID"]);
                            objWMMessageLogInfo.Subject = Convert.ToString(dr["Subject"]);
                            objWMMessageLogInfo.Message = Convert.ToString(dr["MessageText"]);
                            objWMMessageLogInfo.To = Convert.ToString(dr["SendTo"]);
                            objWMMessageLogInfo.ToIOS = Convert.ToString(dr["SendToIOS"]);
                            objWMMessageLogInfo.From = Convert.ToString(dr["SendFrom"]);
                            objWMMessageLogInfo.Type = Convert.ToString(dr["Type"]);
                            objWMMessageLogInfo.LogID = Convert.ToInt32(dr["LogID"]);
                            logList.Add(objWMMessageLogInfo);
                        }
                    }
                }
                return logList;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (objCreateDataConfig != null)
                {
                    objCreateDataConfig.DisposeDataConfigObject();
                }
            }
        }

        #endregion
    }
}
