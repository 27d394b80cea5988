// Stand-in for the host application's framework: what the host hands an engine to read its model and make messages.
using Syrofen.Support.Units;
using Syrofen.Support.User;

namespace Syrofen.Calculations.Support
{
    public interface INumericalEngineInput
    {
        int ActiveScenario { get; }

        IUserNotification[] CreateErrorUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId);

        IUserNotification[] CreateErrorUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId, object[] messageParameters, Unit[] units);

        IUserNotification[] CreateWarningUserNotification(int elementId, MessageKeys messageKey, int messageKeyMapId);

        bool IsValidElementID(ModelingElementType modelingElementType, int elementId);

        object GetSupportElementValue(string supportElementTypeName, string fieldName, int supportElementId);

        object GetSupportElementValue(string supportElementTypeName, string fieldName, int supportElementId, UnitConversionManager.UnitIndex unitIndex);

        object GetDomainElementValue(string alternativeTypeName, string domainElementTypeName, string fieldName, int domainElementId);

        object GetModelingElementFieldValue(string fieldName, ModelingElementType modelingElementType, int elementTypeId, int elementId);

        void SetActiveScenario(int scenarioId, object progressIndicator);

        int GetDomainElementTypeID(int domainElementId);
    }
}
