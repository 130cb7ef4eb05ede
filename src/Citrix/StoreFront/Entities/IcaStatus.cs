/*
 * Four outcomes of an ICA step; Unknown, the first member, is the enum's default.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.Entities
{
    public enum IcaStatus
    {
        Unknown,
        Success,
        Retry,
        Failure
    }
}
