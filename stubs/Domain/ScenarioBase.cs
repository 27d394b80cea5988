// Stand-in for the host application's framework: a scenario of the host's model and its result time steps.
using System;
using Syrofen.Support.Units;

namespace Syrofen.Domain.ModelingObjects
{
    public class ScenarioBase : IScenario
    {
        private double[] m_timeStepsInSeconds;

        public ScenarioBase(int id, double[] timeStepsInSeconds)
        {
            Id = id;
            m_timeStepsInSeconds = timeStepsInSeconds;
        }

        public int Id { get; private set; }

        // The stand-in keeps one set of calculation options a scenario, under the scenario's id.
        public int CalculationOptionsID(string numericalEngineTypeName)
        {
            return Id;
        }

        public ScenarioResultManager ResultManager(string numericalEngineTypeName)
        {
            return new ScenarioResultManager(m_timeStepsInSeconds);
        }
    }

    public class ScenarioResultManager
    {
        private double[] m_timeStepsInSeconds;

        public ScenarioResultManager(double[] timeStepsInSeconds)
        {
            m_timeStepsInSeconds = timeStepsInSeconds;
        }

        // TimeUnit has Seconds alone, so the steps go out as they are held, as a copy the caller may sort.
        public double[] TimeSteps(TimeUnit timeUnit)
        {
            return (double[])m_timeStepsInSeconds.Clone();
        }
    }
}
