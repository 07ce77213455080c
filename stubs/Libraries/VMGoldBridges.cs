/*
 * Stand-ins for the maker's settings and common-library bridges (Bralerio.Shared.VMGold,
 * Bralerio.AppServices.IBridge.VMGold, Bralerio.AppServices.BridgeFactory.VMGold), with only the
 * members this project calls. They read and write through DataLib, with the stored procedures of
 * the schema that ships in src/Schema.
 */
using System.Data;
using System.Data.SqlClient;
using Bralerio.AppServices.IBridge.VMGold;
using Bralerio.Shared.DataAccess;
using Bralerio.Shared.VMGold;

namespace Bralerio.Shared.VMGold
{
    public enum VMGoldConfigurationSettings
    {
        VMGOLD,
        WealthMagicSettings
    }
}

namespace Bralerio.AppServices.IBridge.VMGold
{
    public interface IConfigurationSettingsBridge
    {
        /// <summary>The SettMastID, SettValue rows of the user in the application mode.</summary>
        DataTable GetSettings(int userId, int appModeId);
    }

    public interface IConfigurationSettingsBridgeExtended
    {
        /// <summary>The SettMastID, SettValue rows of the user in the application mode for the IFA.</summary>
        DataSet GetDefaultSettings(int userId, int appModeId, int ifaId);
    }

    public interface ICommonLibBridge
    {
        /// <summary>Stores the database connection's id for the login session.</summary>
        void UpdateActiveUserSQLSessionID(int loginUserSessionID);
    }
}

namespace Bralerio.AppServices.BridgeFactory.VMGold
{
    public class ConfigurationSettingsBridgeFactory
    {
        private readonly DataLib dataLib;

        public ConfigurationSettingsBridgeFactory(DataLib dataLib)
        {
            this.dataLib = dataLib;
        }

        public IConfigurationSettingsBridge GetConfigurationSettingsBridge(VMGoldConfigurationSettings settings)
        {
            return new ConfigurationSettingsBridge(dataLib);
        }

        public IConfigurationSettingsBridgeExtended GetConfigurationSettingsBridgeExtended(VMGoldConfigurationSettings settings)
        {
            return new ConfigurationSettingsBridge(dataLib);
        }
    }

    public class CommonLibBridgeFactory
    {
        private readonly DataLib dataLib;

        public CommonLibBridgeFactory(DataLib dataLib)
        {
            this.dataLib = dataLib;
        }

        public ICommonLibBridge GetCommonLibBridge()
        {
            return new CommonLibBridge(dataLib);
        }
    }

    internal class ConfigurationSettingsBridge : IConfigurationSettingsBridge, IConfigurationSettingsBridgeExtended
    {
        private readonly DataLib dataLib;

        internal ConfigurationSettingsBridge(DataLib dataLib)
        {
            this.dataLib = dataLib;
        }

        public DataTable GetSettings(int userId, int appModeId)
        {
            return dataLib.ExecuteDataset(CommandType.StoredProcedure, dataLib.DBInUse + ".dbo.spGetSettings",
                new SqlParameter("@UserID", userId), new SqlParameter("@AppModeID", appModeId)).Tables[0];
        }

        public DataSet GetDefaultSettings(int userId, int appModeId, int ifaId)
        {
            return dataLib.ExecuteDataset(CommandType.StoredProcedure, dataLib.DBInUse + ".dbo.spGetDefaultSettings",
                new SqlParameter("@UserID", userId), new SqlParameter("@AppModeID", appModeId), new SqlParameter("@IFAID", ifaId));
        }
    }

    internal class CommonLibBridge : ICommonLibBridge
    {
        private readonly DataLib dataLib;

        internal CommonLibBridge(DataLib dataLib)
        {
            this.dataLib = dataLib;
        }

        public void UpdateActiveUserSQLSessionID(int loginUserSessionID)
        {
            dataLib.ExecuteNonQuery(CommandType.StoredProcedure, dataLib.DBInUse + ".dbo.spUpdateActiveUserSQLSessionID",
                new SqlParameter("@LoginUserSessionID", loginUserSessionID));
        }
    }
}
