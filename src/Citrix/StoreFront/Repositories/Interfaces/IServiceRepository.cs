/*
 * Contract for storing services from an auth header and its response URI, and looking values up by
 * id.
 */
using System;
using MideZa.Connectors.Model.Citrix.StoreFront.Entities;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Repositories.Interfaces
{
    public interface IServiceRepository
    {
        void Add(AuthHeader header, Uri responseUri);
        string GetValue(string id);
    }
}
