/*
 * Empty exception; the connector catches it while fetching resources and ends the run with
 * success.
 */
namespace MideZa.Connectors.Model.Citrix.StoreFront.Helpers
{
    using System;

    public class ApplicationExitException : Exception
    {
        public ApplicationExitException()
        { }
    }
}
