/*
 * Picks the platform-specific launch and protocol behaviour. Both implementations are injected
 * once, so each call for the same platform returns the same instance.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.OS.Factory
{
    public class SpecificOSFactory : ISpecificOSFactory
    {
        private readonly ISpecificOS _linuxSpecific;
        private readonly ISpecificOS _windowsSpecific;

        public SpecificOSFactory(LinuxSpecific linuxSpecific, WindowsSpecific windowsSpecific)
        {
            _linuxSpecific = linuxSpecific;
            _windowsSpecific = windowsSpecific;
        }

        public virtual ISpecificOS Create(SupportedOS supportedOS)
        {
            // Any value other than Windows falls back to the Linux implementation.
            return (supportedOS == SupportedOS.Windows) ? _windowsSpecific : _linuxSpecific;
        }
    }
}
