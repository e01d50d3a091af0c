/*
 * Runs energy aggregation for a set of studies, one adapter run per study, and reports the outcome
 * through the base class events and through exceptions. RunImpl shares one engine input across all
 * studies and calls RunEnergyAggregationRun for each one. It collects fatal and warning
 * notifications rather than stopping at the first study that fails. Each study writes its results
 * to a file named by EnergyAggregationResultDataConnection.OutputFileName, and that connection
 * computes the same name when it reads results. Progress from the adapter is passed on as step
 * progress events only while that study's run is under way.
 */
using System;
using System.Collections;

using Syrofen.Support.Support;
using Syrofen.Support.User;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Calculations.Support;

using Syrofen.Water.EnergyAggregation.Calculations.Support;

namespace Syrofen.Water.EnergyAggregation.Calculations.Domain
{
	/// <summary>
	/// Class definition EnergyAggregationNumericalEngine.
	/// </summary>
	/// 
	public class EnergyAggregationNumericalEngine : NumericalEngineBase, IValidatingNumericalEngine
    {
		#region Constructor

			/// <summary>
		/// Initializes a new instance of the <see cref="EnergyAggregationNumericalEngine"/> class.
		/// </summary>
		/// <param name="domainDataSet">The domain data set.</param>
        /// <param name="numericalEngineTypeName">Name of the numerical engine type.</param>
		public EnergyAggregationNumericalEngine(IDomainDataSet domainDataSet, string numericalEngineTypeName) : base(domainDataSet, numericalEngineTypeName)
		{
        }
		#endregion

        #region Public methods

        /// <summary>
        /// Validates the specified energy aggregation studies.
        /// </summary>
        /// <param name="energyAggregationStudies">The energy aggregation studies.</param>
        public void Validate(ModelingElementCollection energyAggregationStudies)
        {
            throw new NotImplementedException("Direct validation of the EnergyAggregationNumericalEngine not supported.");
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Runs the impl.
        /// </summary>
        /// <param name="energyAggregationStudies">The energy aggregation studies.</param>
        protected override void RunImpl(ModelingElementCollection energyAggregationStudies)
        {
            OnCalculationStarted(EventArgs.Empty);

            // Declared outside the try so that the outer finally can dispose it once, after every
            // study has run.
            INumericalEngineInput engineInput = null;
            // Notifications are gathered across all studies and thrown only after the loop, once
            // the calculation-finished event has been raised.
            ArrayList fatalErrorMessages = new ArrayList();
            ArrayList warningMessages = new ArrayList();

            try
            {
                engineInput = new GenericNumericalEngineInput(DomainDataSet);
                engineInput.SetErrorSource("EnergyAggregationCalcError");

                for (int index = 0; index < energyAggregationStudies.Count; index++)
                {
                    IModelingElement energyAggregationStudy = energyAggregationStudies[index];
                    // Started and finished events pair up for each study, because the finally
                    // below raises the finished event whether the run succeeds, throws a collected
                    // exception or throws anything else.
                    OnScenarioCalculationStarted(EventArgs.Empty);
                    try
                    {
                        RunEnergyAggregationRun(engineInput, energyAggregationStudy);
                    }
                    catch (Syrofen.Calculations.Support.EngineFatalErrorException e)
                    {
                        // GetUpperBound(0) is the last index, so the bound is inclusive, and an
                        // empty notification array gives -1 and adds nothing.
                        for (int i = 0; i <= e.UserNotifications.GetUpperBound(0); i++)
                        {
                            fatalErrorMessages.Add(e.UserNotifications[i]);
                        }
                        // Catching here lets the loop go on to the next study, so one failed study
                        // does not stop the others from running.
                        continue;
                    }
                    catch (EngineWarningsException e)
                    {
                        for (int i = 0; i <= e.UserNotifications.GetUpperBound(0); i++)
                        {
                            warningMessages.Add(e.UserNotifications[i]);
                        }
                        continue;
                    }
                    finally
                    {
                        OnScenarioCalculationFinished(EventArgs.Empty);
                    }
                }
            }
            finally
            {
                ((IDisposable)engineInput).Dispose();
                engineInput = null;

                OnCalculationFinished(EventArgs.Empty);
            }

            // Fatal errors outrank warnings. With 2 fatal and 1 warning notification, a single
            // fatal exception carries all 3, fatal ones first, so no warning is lost. Warnings are
            // thrown on their own only when no study failed fatally.
            if (fatalErrorMessages.Count > 0)
            {
                fatalErrorMessages.AddRange(warningMessages);
                throw new EngineFatalErrorException((IUserNotification[])fatalErrorMessages.ToArray(typeof(IUserNotification)));
            }
            if (warningMessages.Count > 0)
            {
                throw new EngineWarningsException((IUserNotification[])warningMessages.ToArray(typeof(IUserNotification)));
            }
        }


        /// <summary>
        /// News the result data connection.
        /// </summary>
        /// <returns></returns>
        protected override IResultDataConnection NewResultDataConnection()
        {
            // The connection is given this engine and builds its output file names from the same
            // data set that the runs write to.
            return new EnergyAggregationResultDataConnection(DomainDataSet, this);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Engines the runner_ calculation progress step.
        /// </summary>
        /// <param name="progress">The progress.</param>
        private void EngineRunner_CalculationProgress(int progress)
        {
            // Wraps each integer progress value from the adapter in a step progress event that
            // carries the localized text for the CalculatingEA key.
            CalculationStepProgressEventArgs args = new CalculationStepProgressEventArgs(progress, TextManager.Current["CalculatingEA"], false);
            OnCalculationStepProgress(args);
        }

        /// <summary>
        /// Runs the energy aggregation run.
        /// </summary>
        /// <param name="engineInput">The engine input.</param>
        /// <param name="energyAggregationRun">The energy aggregation run.</param>
        private void RunEnergyAggregationRun(INumericalEngineInput engineInput, IModelingElement energyAggregationRun)
        {
            EnergyAggregationEngineAdapter engine = new EnergyAggregationEngineAdapter(engineInput);
            // The handler is removed in the finally even when Run throws, so a new adapter is made
            // for each study and none of them keeps raising progress into this engine after its
            // study ends.
            engine.CalculationProgress += EngineRunner_CalculationProgress;
            try
            {
                // The name is built from the study's Id, which ties the output to that study. The
                // result connection recomputes the name the same way when it opens or deletes
                // results.
                string fileName = EnergyAggregationResultDataConnection.OutputFileName(DomainDataSet, energyAggregationRun.Id);
                engine.Run(DomainDataSet, energyAggregationRun, fileName);
            }
            finally
            {
                engine.CalculationProgress -= EngineRunner_CalculationProgress;
            }
        }
        #endregion
    }
}
