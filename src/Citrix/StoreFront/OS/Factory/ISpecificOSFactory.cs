/*
 * Contract for getting the platform-specific behaviour for a SupportedOS value.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.OS.Factory
{
    public interface ISpecificOSFactory
    {
        ISpecificOS Create(SupportedOS supportedOS);
    }
}
