/*
 * Holds a parsed launch result: a status that stays Unknown until set, the ICA content, or the
 * retry address and timeout.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.Entities
{
    public class IcaXmlData
    {
        #region Fields and Properties

        public string ICAContent { get; set; }
        public IcaStatus Status { get; set; } = IcaStatus.Unknown;
        public int RetryTimeout { get; set; }
        public string RetryUrl { get; set; }

        #endregion
    }
}
