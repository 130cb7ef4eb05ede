/*
 * Runs a common connect flow for connectors and tracks their state. Connect calls the
 * OnBeforeConnect hook and then the subclass's ConnectAction, and wraps the returned code in a
 * Result. Exceptions from either step are turned into results, and every failure except a thread
 * abort moves State to FatalError. Each change to State is logged and raised through
 * ConnectorStateChanged, and once State is Disposed it no longer changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using MideZa.Connectors.ArgumentsParser.Interfaces.Model;
using MideZa.Connectors.Interfaces;
using MideZa.Connectors.Services.Errors;
using MideZa.Connectors.Services.Errors.Helpers;
using MideZa.Connectors.Services.Logging.Interfaces;

namespace MideZa.Connectors.Model.Base
{
    public abstract class AbstarctConnector : IConnector
    {
        #region Fields and Properties

        private ConnectorState _state = ConnectorState.Instantiated;
        protected readonly ILogger Logger;
        protected readonly IErrorHandler ErrorHandler;

        public abstract IArgumentEntriesContainer AvailabeArguments { get; }

        public abstract string Name { get; }
        public ConnectorState State
        {
            get => _state;
            protected set
            {
                ConnectorState oldState = _state;

                // Disposed is final: any later assignment is ignored, so it produces no log line
                // and no event.
                if (oldState == ConnectorState.Disposed) return;

                _state = value;

                Logger.Log($"{Name} connector's state changed {oldState} => {_state}");

                OnConnectorStateChanged(oldState);
            }
        }

        public event StateChangedEventHandler ConnectorStateChanged;

        #endregion

        #region Constructors

        protected AbstarctConnector(ILogger logger, IErrorHandler errorHandler)
        {
            Logger = logger;
            ErrorHandler = errorHandler;
        }

        #endregion

        #region Methods

        protected virtual void OnBeforeConnect(string[] arguments)
        {
        }

        protected abstract ResultCode ConnectAction();

        public virtual Result Connect(string[] arguments)
        {
            try
            {
                OnBeforeConnect(arguments);

                ResultCode errorCode = ConnectAction();

                return new Result(errorCode);
            }
            catch (InternalExecutionException ex)
            {
                State = ConnectorState.FatalError;
                // Reports the last error stored in ErrorHandler together with the exception's
                // message.
                return new Result(ErrorHandler.Errors.LastOrDefault(), ex.Message);
            }
            catch (ThreadAbortException)
            {
                // A thread abort is reported as a cancellation and leaves State unchanged.
                return new Result(ResultCode.ConnectionCancelled);
            }
            catch (Exception ex)
            {
                Logger.Log(ex, "during connecting");

                string message = ex.Message;
                // ThrowError records the code and sets State to FatalError before the result is
                // built.
                ResultCode errorCode = ThrowError(ResultCode.UnknownException, message);

                return new Result(errorCode, message);
            }
        }

        protected virtual void OnConnectorStateChanged(ConnectorState oldState)
        {
            ConnectorStateChanged?.Invoke(this, oldState, State);
        }

        /// <summary>
        /// Stores the error in the handler and sets State to FatalError, which logs and raises the
        /// event. It then hands the code back so the caller can return it in one step.
        /// </summary>
        protected ResultCode ThrowError(ResultCode errorCode, params object[] arguments)
        {
            // store an error
            ErrorHandler.ThrowError(errorCode, arguments);
            State = ConnectorState.FatalError;
            return errorCode;
        }

        #region IDisposable

        public virtual void Dispose()
        {
            // State is set before the logger is disposed, so the setter can still log this last
            // change.
            State = ConnectorState.Disposed;
            Logger.Dispose();
        }

        #endregion

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
