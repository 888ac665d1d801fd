/*
 * Adds no members of its own; everything comes from ClientBaseEntity closed over SyncTaskEntity.
 */
namespace Com.Valrara.Common.Entity
{
    public class ClientWebEntity : ClientBaseEntity<SyncTaskEntity>
    {
        #region Public Constructors

        #endregion Public Constructors

        #region Public Properties

        #endregion Public Properties
    }
}
