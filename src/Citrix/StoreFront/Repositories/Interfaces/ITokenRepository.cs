/*
 * Contract for storing service tokens and looking up a value by id.
 */
using MideZa.Connectors.Model.Citrix.StoreFront.Entities;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Repositories.Interfaces
{
    public interface ITokenRepository
    {
        void Add(ServiceToken value);
        string GetValue(string id);
    }
}
