/*
 * The two platforms that Program builds platform-specific behaviour for.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.OS
{
    public enum SupportedOS
    {
        Windows,
        Linux
    }
}
