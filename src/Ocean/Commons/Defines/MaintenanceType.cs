/*
 * Maintenance scope, which covers either the whole service or only social features.
 */
namespace Ocean.Commons.Defines
{
    public enum MaintenanceType
    {
        All,
        Social
    }
}
