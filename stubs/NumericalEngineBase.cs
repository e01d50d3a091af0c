// Stand-in for the host modeling framework: numerical engines, their input and their errors.
using System;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.User;

namespace Syrofen.Calculations.Support
{
    public abstract class NumericalEngineBase : INumericalEngine
    {
        IResultDataConnection m_resultDataConnection;

        protected NumericalEngineBase(IDomainDataSet domainDataSet, string numericalEngineTypeName)
        {
            DomainDataSet = domainDataSet;
        }

        public event EventHandler CalculationStarted;
        public event EventHandler CalculationFinished;
        public event EventHandler ScenarioCalculationStarted;
        public event EventHandler ScenarioCalculationFinished;
        public event EventHandler<CalculationStepProgressEventArgs> CalculationStepProgress;

        public IDomainDataSet DomainDataSet { get; }

        /// <summary>
        /// The connection to the engine's results, made once.
        /// </summary>
        public IResultDataConnection ResultDataConnection
        {
            get
            {
                if (m_resultDataConnection == null)
                {
                    m_resultDataConnection = NewResultDataConnection();
                }
                return m_resultDataConnection;
            }
        }

        public void Run(ModelingElementCollection elements)
        {
            RunImpl(elements);
        }

        protected abstract void RunImpl(ModelingElementCollection elements);
        protected abstract IResultDataConnection NewResultDataConnection();

        protected void OnCalculationStarted(EventArgs e) { CalculationStarted?.Invoke(this, e); }
        protected void OnCalculationFinished(EventArgs e) { CalculationFinished?.Invoke(this, e); }
        protected void OnScenarioCalculationStarted(EventArgs e) { ScenarioCalculationStarted?.Invoke(this, e); }
        protected void OnScenarioCalculationFinished(EventArgs e) { ScenarioCalculationFinished?.Invoke(this, e); }
        protected void OnCalculationStepProgress(CalculationStepProgressEventArgs e) { CalculationStepProgress?.Invoke(this, e); }
    }

    public interface IValidatingNumericalEngine
    {
        void Validate(ModelingElementCollection elements);
    }

    public class CalculationStepProgressEventArgs : EventArgs
    {
        public CalculationStepProgressEventArgs(int progress, string message, bool indeterminate)
        {
            Progress = progress;
            Message = message;
        }

        public int Progress { get; }
        public string Message { get; }
    }

    public interface INumericalEngineInput : IDisposable
    {
        /// <summary>
        /// The source that the engine's notifications carry.
        /// </summary>
        string ErrorSource { get; }
        void SetErrorSource(string errorSource);
    }

    public class GenericNumericalEngineInput : INumericalEngineInput
    {
        public GenericNumericalEngineInput(IDomainDataSet domainDataSet)
        {
        }

        public string ErrorSource { get; private set; }

        public void SetErrorSource(string errorSource)
        {
            ErrorSource = errorSource;
        }

        public void Dispose()
        {
            // The stand-in input holds nothing to release.
        }
    }

    public class EngineFatalErrorException : Exception
    {
        public EngineFatalErrorException(IUserNotification[] userNotifications)
            : base(userNotifications[0].Message)
        {
            UserNotifications = userNotifications;
        }

        public IUserNotification[] UserNotifications { get; }
    }

    public class EngineWarningsException : Exception
    {
        public EngineWarningsException(IUserNotification[] userNotifications)
            : base(userNotifications[0].Message)
        {
            UserNotifications = userNotifications;
        }

        public IUserNotification[] UserNotifications { get; }
    }
}
