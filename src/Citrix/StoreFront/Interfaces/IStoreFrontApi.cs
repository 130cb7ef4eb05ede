/*
 * Contract for working with a StoreFront store: initializing with settings, listing resources at a
 * URL, fetching ICA content and launching it as a process, with events raised around
 * authentication.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MideZa.Connectors.Model.Citrix.StoreFront.Entities;

namespace MideZa.Connectors.Model.Citrix.StoreFront.Interfaces
{
    public interface IStoreFrontApi
    {
        event Action Authenticating;
        event Action Authenticated;

        void Initialize(Settings settings);
        List<AvailableResource> GetResources(string url);
        string GetICAContent(string icaAddress, string url);
        Process LaunchICA(string icaContent);
    }
}
