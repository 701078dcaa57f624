/*
 * Defines the kinds of scoped action and the contract they share: an id, the owning request's id,
 * the kind and the start time.
 */
namespace Renbera.Agent.Module.IIS_Data
{
    public enum DerivedType
    {
        Database = 0,
        HttpRequestAction = 1,
        Method = 2
    }

    public interface IScopedAction
    {
        string Id { get; set; }

        DerivedType ScopeType { get; }

        string RequestId { get; set; }

        long StartTime { get; }
    }
}
