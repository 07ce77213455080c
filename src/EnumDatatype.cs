namespace Bralerio.AppServices.Messaging
{
    internal class EnumDatatype
    {
        /// <summary>
        /// Type of a connection log entry
        /// </summary>
        internal enum DBLogMode
        {
            BeginConnection = 1,
            CloseConnection = 2
        }
    }
}
