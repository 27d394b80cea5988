// Stand-in for the host application itself (the water distribution modelling application, its data model, its EPANET
// hydraulic engine and its energy cost engine): a plain in-memory model that a caller fills, answering the engine's
// calls from what it holds. It computes no hydraulics: the model holds the pumps' wire power and the time steps.
using System;
using System.Collections.Generic;
using Syrofen.Calculations.Support;
using Syrofen.Domain.ModelingObjects;
using Syrofen.Support.Support;
using Syrofen.Support.Units;
using Syrofen.Support.User;

namespace Syrofen.Domain
{
    public class HostModel : IDomainDataSet, INumericalEngineInput, IScenarioManager, ICalculationOptionsManager, IFieldManager, IResultTimeVariantField
    {
        public const int StandardPumpTypeID = 68;
        public const int VariableSpeedPumpBatteryTypeID = 72;

        private static readonly Dictionary<string, int> SupportElementTypeIDs = new Dictionary<string, int>
        {
            { "Pattern", 201 }, { "EnergyPricing", 202 }, { "PowerMeter", 203 }, { "EnergyAggregationStudy", (int)StudyType.EnergyAggregation }
        };

        // Id 1 is the host's fixed pattern (IdahoPatternCalculator.FixedPatternID).
        private int m_nextID = 2;
        private Dictionary<int, ModelElement> m_elements = new Dictionary<int, ModelElement>();
        private Dictionary<int, double[]> m_timeSteps = new Dictionary<int, double[]>();
        private Dictionary<Tuple<int, int>, double[]> m_wirePowers = new Dictionary<Tuple<int, int>, double[]>();

        public HostModel()
        {
            EpaNetEngine = new HostEngine();
            EnergyCostEngine = new HostEngine();
        }

        public HostEngine EpaNetEngine { get; private set; }

        public HostEngine EnergyCostEngine { get; private set; }

        public int ActiveScenario { get; private set; }

        public IScenarioManager ScenarioManager
        {
            get { return this; }
        }

        public IFieldManager FieldManager
        {
            get { return this; }
        }

        #region Filling the model

        /// <summary>A support element of a type named in SupportElementTypeIDs, with its fields; a collection field is a FieldCollection.</summary>
        public int AddSupportElement(string typeName, string label, params (string Name, object Value)[] fields)
        {
            return Add(ModelingElementType.Support, SupportElementTypeIDs[typeName], label, fields);
        }

        /// <summary>A pump of a domain element type id, with its alternatives' values (EnergyCost_EnergyPricingID).</summary>
        public int AddPump(string label, int domainElementTypeID, params (string Name, object Value)[] values)
        {
            return Add(ModelingElementType.DomainElement, domainElementTypeID, label, values);
        }

        /// <summary>A scenario with its EPANET calculation options and result time steps, and whether each engine has its results.</summary>
        public int AddScenario(string label, DateTime analysisStartTime, DateTime baseDate, double[] timeStepsInSeconds, bool hasHydraulicResults, bool hasEnergyCostResults, TimeAnalysisType timeAnalysisType = TimeAnalysisType.Extended)
        {
            int id = Add(ModelingElementType.Scenario, 0, label, new[] { ("TimeAnalysisType", (object)(int)timeAnalysisType), ("EpaNetEngine_AnalysisStartTime", analysisStartTime), ("EpaNetEngine_BaseDate", baseDate) });
            m_timeSteps[id] = timeStepsInSeconds;
            EpaNetEngine.SetHasResults(id, hasHydraulicResults);
            EnergyCostEngine.SetHasResults(id, hasEnergyCostResults);
            return id;
        }

        /// <summary>The energy cost engine's wire power of a pump in a scenario, in kW at each time step.</summary>
        public void SetWirePower(int pumpID, int scenarioID, params double[] wirePowers)
        {
            m_wirePowers[Tuple.Create(pumpID, scenarioID)] = wirePowers;
        }

        public IModelingElement Element(int id)
        {
            return m_elements[id];
        }

        private int Add(ModelingElementType kind, int typeID, string label, (string Name, object Value)[] fields)
        {
            ModelElement element = new ModelElement(m_nextID++, kind, typeID, label);
            foreach (var field in fields)
            {
                element.Fields[field.Name] = field.Value;
            }
            m_elements.Add(element.Id, element);
            return element.Id;
        }

        #endregion

        #region IDomainDataSet

        public ISupportElementManager SupportElementManager(int supportElementTypeId)
        {
            return new SupportElementFields(this, supportElementTypeId);
        }

        public INumericalEngine NumericalEngine(string numericalEngineTypeName)
        {
            switch (numericalEngineTypeName)
            {
                case "EpaNetEngine":
                    return EpaNetEngine;
                case "EnergyCostEngine":
                    return EnergyCostEngine;
            }
            throw new KeyNotFoundException("The host has no numerical engine " + numericalEngineTypeName + ".");
        }

        public bool Exists(int elementId)
        {
            return m_elements.ContainsKey(elementId);
        }

        IScenario IScenarioManager.Element(int scenarioId)
        {
            return new ScenarioBase(scenarioId, m_timeSteps[scenarioId]);
        }

        // The stand-in keeps one set of calculation options a scenario, for every engine.
        public ICalculationOptionsManager CalculationOptionsManager(string numericalEngineTypeName)
        {
            return this;
        }

        public IField CalculationOptionsField(string fieldName)
        {
            return new HostField(id => m_elements[id].Fields[fieldName]);
        }

        public IResultTimeVariantField ResultField(string fieldName, string numericalEngineTypeName, string resultRecordTypeName)
        {
            if (fieldName != "IdahoPumpEnergyCostResults_WirePower")
            {
                throw new KeyNotFoundException("The host holds no result field " + fieldName + ".");
            }
            return this;
        }

        public object GetValue(int elementId, int scenarioId, int timeStepIndex)
        {
            double[] wirePowers;
            if (m_wirePowers.TryGetValue(Tuple.Create(elementId, scenarioId), out wirePowers) && timeStepIndex < wirePowers.Length)
            {
                return wirePowers[timeStepIndex];
            }
            return null;
        }

        #endregion

        #region INumericalEngineInput

        public IUserNotification[] CreateErrorUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId)
        {
            return new IUserNotification[] { new UserNotification(true, elementId, messageKey, messageKeyMapId, new object[0]) };
        }

        public IUserNotification[] CreateErrorUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId, object[] messageParameters, Unit[] units)
        {
            return new IUserNotification[] { new UserNotification(true, elementId, messageKey, messageKeyMapId, messageParameters) };
        }

        public IUserNotification[] CreateWarningUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId)
        {
            return new IUserNotification[] { new UserNotification(false, elementId, messageKey, messageKeyMapId, new object[0]) };
        }

        public bool IsValidElementID(ModelingElementType modelingElementType, int elementId)
        {
            ModelElement element;
            return m_elements.TryGetValue(elementId, out element) && element.Kind == modelingElementType;
        }

        public object GetSupportElementValue(string supportElementTypeName, string fieldName, int supportElementId)
        {
            return SupportElementValue(SupportElementTypeIDs[supportElementTypeName], fieldName, supportElementId);
        }

        // The stand-in holds every value in the unit the engine reads it in.
        public object GetSupportElementValue(string supportElementTypeName, string fieldName, int supportElementId, UnitConversionManager.UnitIndex unitIndex)
        {
            return GetSupportElementValue(supportElementTypeName, fieldName, supportElementId);
        }

        public object GetDomainElementValue(string alternativeTypeName, string domainElementTypeName, string fieldName, int domainElementId)
        {
            object value;
            return m_elements[domainElementId].Fields.TryGetValue(fieldName, out value) ? value : null;
        }

        public object GetModelingElementFieldValue(string fieldName, ModelingElementType modelingElementType, int elementTypeId, int elementId)
        {
            ModelElement element = m_elements[elementId];
            return fieldName == "Label" ? element.Label : element.Fields[fieldName];
        }

        public void SetActiveScenario(int scenarioId, object progressIndicator)
        {
            ActiveScenario = scenarioId;
        }

        public int GetDomainElementTypeID(int domainElementId)
        {
            return m_elements[domainElementId].TypeID;
        }

        #endregion

        /// <summary>
        /// Null where no element of that type has the id; a field the element does not hold throws, as a field
        /// missing from the host's schema does.
        /// </summary>
        private object SupportElementValue(int supportElementTypeID, string fieldName, int supportElementID)
        {
            ModelElement element;
            if (!m_elements.TryGetValue(supportElementID, out element) || element.Kind != ModelingElementType.Support || element.TypeID != supportElementTypeID)
            {
                return null;
            }
            return element.Fields[fieldName];
        }

        private class ModelElement : IModelingElement
        {
            public ModelElement(int id, ModelingElementType kind, int typeID, string label)
            {
                Id = id;
                Kind = kind;
                TypeID = typeID;
                Label = label;
                Fields = new Dictionary<string, object>();
            }

            public int Id { get; private set; }

            public ModelingElementType Kind { get; private set; }

            public int TypeID { get; private set; }

            public string Label { get; private set; }

            public Dictionary<string, object> Fields { get; private set; }
        }

        private class SupportElementFields : ISupportElementManager
        {
            private HostModel m_hostModel;
            private int m_supportElementTypeID;

            public SupportElementFields(HostModel hostModel, int supportElementTypeID)
            {
                m_hostModel = hostModel;
                m_supportElementTypeID = supportElementTypeID;
            }

            public IField SupportElementField(string fieldName)
            {
                return new HostField(id => m_hostModel.SupportElementValue(m_supportElementTypeID, fieldName, id));
            }
        }
    }

    public class HostField : IField
    {
        private Func<int, object> m_getValue;

        public HostField(Func<int, object> getValue)
        {
            m_getValue = getValue;
        }

        public object GetValue(int id)
        {
            return m_getValue(id);
        }
    }

    /// <summary>A collection field of a support element: rows of values under the collection's field names.</summary>
    public class FieldCollection : ICollectionFieldListManager, ISelectableManager
    {
        private string[] m_fieldNames;
        private List<object[]> m_rows = new List<object[]>();

        public FieldCollection(params string[] fieldNames)
        {
            m_fieldNames = fieldNames;
        }

        public int Count
        {
            get { return m_rows.Count; }
        }

        public FieldCollection Row(params object[] values)
        {
            m_rows.Add(values);
            return this;
        }

        public IField Field(string fieldName)
        {
            int column = Array.IndexOf(m_fieldNames, fieldName);
            if (column < 0)
            {
                throw new KeyNotFoundException("The collection has no field " + fieldName + ".");
            }
            return new HostField(row => m_rows[row][column]);
        }

        /// <summary>The rows that pass every condition (each an equality); the order is the rows' own.</summary>
        public HmIDCollection SelectElementIDs(SortContextCollection sortContextCollection, FilterContextCollection filterContextCollection)
        {
            HmIDCollection rows = new HmIDCollection(Count);
            for (int row = 0; row < Count; row++)
            {
                if (filterContextCollection.TrueForAll(filter => Equals(filter.Field.GetValue(row), filter.Value)))
                {
                    rows.Add(row);
                }
            }
            return rows;
        }
    }

    /// <summary>The host's EPANET or energy cost engine: it records the scenarios it runs and gives them results.</summary>
    public class HostEngine : INumericalEngine, IResultDataConnection
    {
        private HashSet<int> m_scenariosWithResults = new HashSet<int>();

        public HostEngine()
        {
            RanScenarioIDs = new List<int>();
        }

        public List<int> RanScenarioIDs { get; private set; }

        public IResultDataConnection ResultDataConnection
        {
            get { return this; }
        }

        /// <summary>
        /// In this stub, Run computes nothing. It records each scenario's id in RanScenarioIDs and
        /// marks the scenario as having results, so HasResults then returns true for it. The host's
        /// EPANET and energy cost engines calculate results for the scenarios they run.
        /// </summary>
        public void Run(ModelingElementCollection scenarios)
        {
            foreach (IModelingElement scenario in scenarios)
            {
                RanScenarioIDs.Add(scenario.Id);
                m_scenariosWithResults.Add(scenario.Id);
            }
        }

        public bool HasResults(int scenarioId)
        {
            return m_scenariosWithResults.Contains(scenarioId);
        }

        internal void SetHasResults(int scenarioId, bool hasResults)
        {
            if (hasResults)
            {
                m_scenariosWithResults.Add(scenarioId);
            }
        }
    }

    /// <summary>A message the engine made through the host: which check fired, on which element.</summary>
    public class UserNotification : IUserNotification
    {
        public UserNotification(bool isError, int elementId, MessageKeys messageKey, int messageKeyMapId, object[] messageParameters)
        {
            IsError = isError;
            ElementId = elementId;
            MessageKey = messageKey;
            MessageKeyMapId = messageKeyMapId;
            MessageParameters = messageParameters;
        }

        public bool IsError { get; private set; }

        public int ElementId { get; private set; }

        public MessageKeys MessageKey { get; private set; }

        public int MessageKeyMapId { get; private set; }

        public object[] MessageParameters { get; private set; }

        public override string ToString()
        {
            return (IsError ? "error " : "warning ") + MessageKeyMapId + " " + MessageKey + " on element " + ElementId;
        }
    }
}
