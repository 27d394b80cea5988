// Stand-in for the host application's framework: the Syrofen.Domain data model the engine reads through.
using System.Collections.Generic;
using Syrofen.Support.Support;

namespace Syrofen.Domain
{
    public interface IDomainDataSet
    {
        IScenarioManager ScenarioManager { get; }

        IFieldManager FieldManager { get; }

        ISupportElementManager SupportElementManager(int supportElementTypeId);

        INumericalEngine NumericalEngine(string numericalEngineTypeName);

        bool Exists(int elementId);
    }

    public interface ISupportElementManager
    {
        IField SupportElementField(string fieldName);
    }

    public interface IScenarioManager
    {
        IScenario Element(int scenarioId);

        ICalculationOptionsManager CalculationOptionsManager(string numericalEngineTypeName);
    }

    public interface ICalculationOptionsManager
    {
        IField CalculationOptionsField(string fieldName);
    }

    public interface IFieldManager
    {
        IResultTimeVariantField ResultField(string fieldName, string numericalEngineTypeName, string resultRecordTypeName);
    }

    public interface IField
    {
        object GetValue(int id);
    }

    public interface IResultTimeVariantField
    {
        object GetValue(int elementId, int scenarioId, int timeStepIndex);
    }

    public interface ICollectionFieldListManager
    {
        int Count { get; }

        IField Field(string fieldName);
    }

    public interface ISelectableManager
    {
        HmIDCollection SelectElementIDs(SortContextCollection sortContextCollection, FilterContextCollection filterContextCollection);
    }

    public interface IModelingElement
    {
        int Id { get; }
    }

    public interface IScenario : IModelingElement
    {
        int CalculationOptionsID(string numericalEngineTypeName);
    }

    public interface INumericalEngine
    {
        IResultDataConnection ResultDataConnection { get; }

        void Run(ModelingElementCollection scenarios);
    }

    public interface IResultDataConnection
    {
        bool HasResults(int scenarioId);
    }

    public class ModelingElementCollection : List<IModelingElement>
    {
        public ModelingElementCollection(int capacity) : base(capacity)
        {
        }
    }

    public enum StudyType
    {
        EnergyAggregation = 204
    }

    public enum TimeAnalysisType
    {
        SteadyState,
        Extended
    }
}
