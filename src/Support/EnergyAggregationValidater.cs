/*
 * Provides shared validation steps that collect error and warning notifications about model input
 * and then raise them as exceptions. The Validate helpers test numbers and referenced element IDs
 * and add notifications built by the numerical engine input to two lazily created lists; nothing
 * is thrown while checking. ProcessUserNotifications then turns the collected lists into an
 * EngineFatalErrorException when any error exists, or into an EngineWarningsException after
 * calculation. The lists are never cleared, so notifications accumulate across calls on the same
 * instance.
 */
using System.Collections.Generic;
using Syrofen.Calculations.Support;
using Syrofen.Domain;
using Syrofen.Support.Library;
using Syrofen.Support.Units;
using Syrofen.Support.User;

namespace Syrofen.Water.EnergyAggregation.Calculations.Support
{
    public class EnergyAggregationValidater
    {
        #region Fields

        IList<IUserNotification> m_validationWarningUserNotifications;
        IList<IUserNotification> m_validationErrorUserNotifications;
        INumericalEngineInput m_numericalEngineInput;

        #endregion

        #region Constructor

        public EnergyAggregationValidater(INumericalEngineInput numericalEngineInput)
        {
            m_numericalEngineInput = numericalEngineInput;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Errors take priority: with one or more errors, the exception carries all errors followed
        /// by all warnings, so two errors and one warning give a three-entry array with the warning
        /// last. Warnings alone throw only when postCalculation is true; before calculation they
        /// are kept and the method returns normally.
        /// </summary>
        protected void ProcessUserNotifications(bool postCalculation)
        {
            if (ValidationErrorUserNotifications.Count > 0)
            {
              var errors =
                new IUserNotification[ValidationErrorUserNotifications.Count +
                  ValidationWarningUserNotifications.Count];

              for (var i = 0; i < ValidationErrorUserNotifications.Count; i++)
              {
                errors[i] = ValidationErrorUserNotifications[i];
              }

              for (var i = ValidationErrorUserNotifications.Count;
                  i < ValidationErrorUserNotifications.Count + ValidationWarningUserNotifications.Count; i++)
              {
                errors[i] = ValidationWarningUserNotifications[i - ValidationErrorUserNotifications.Count];
              }

              throw new EngineFatalErrorException(errors);
            }

            if (ValidationWarningUserNotifications.Count > 0 == true && postCalculation == true)
            {
              var warnings = new IUserNotification[ValidationWarningUserNotifications.Count];

              for (var i = 0; i < ValidationWarningUserNotifications.Count; i++)
              {
                warnings[i] = ValidationWarningUserNotifications[i];
              }

              throw new EngineWarningsException(warnings);
            }
        }

        /// <summary>
        /// Wraps the single string parameter in an array and pairs it with Unit.None so the engine
        /// input can format the message.
        /// </summary>
        protected IUserNotification[] CreateErrorUserNotification(int elementId,
            MessageKeys errorMessageKey, int messageKeyMapId, string messageParameter)
        {
            var units = new[] { Unit.None };
            var messageParameters = new object[] { messageParameter };
            return NumericalEngineInput.CreateErrorUserNotification(elementId, errorMessageKey,
                messageKeyMapId, messageParameters, units);
        }

        /// <summary>
        /// Only the first notification from the returned array is recorded.
        /// </summary>
        protected void ValidationError(int ownerElementID, MessageKeys errorMessageKey, int errorMessageKeyMapId)
        {
          ValidationErrorUserNotifications.Add(NumericalEngineInput.CreateErrorUserNotification(ownerElementID,
              errorMessageKey, errorMessageKeyMapId)[0]);
        }

        protected void ValidationError(int ownerElementID, MessageKeys errorMessageKey, int errorMessageKeyMapId,
            string messageParameter)
        {
            ValidationErrorUserNotifications.Add(CreateErrorUserNotification(ownerElementID,
                errorMessageKey, errorMessageKeyMapId, messageParameter)[0]);
        }

        protected void ValidationWarning(int ownerElementID, MessageKeys warningMessageKey, int warningMessageKeyMapId)
        {
            ValidationWarningUserNotifications.Add(
                NumericalEngineInput.CreateWarningUserNotification(ownerElementID, warningMessageKey, warningMessageKeyMapId)[0]);
        }

        /// <summary>
        /// Returns false for null, or for an ID the engine input does not recognize for the given
        /// element type, and records no notification. The object must hold a boxed int, since the
        /// cast is an unboxing conversion.
        /// </summary>
        protected bool IsValidElement(object referencedElement, ModelingElementType referencedElementType)
        {
            int referencedElementID = 0;

            if (referencedElement != null)
            {
                referencedElementID = (int)referencedElement;

              if (NumericalEngineInput.IsValidElementID(referencedElementType, referencedElementID) == false)
              {
                return false;
              }
            }
            else
            {
              return false;
            }
            return true;
        }

        protected int ValidateReferencedElement(object referencedElement, ModelingElementType referencedElementType,
            int ownerElementID,
            MessageKeys invalidMessageKey, int invalidMessageKeyMapId,
            MessageKeys undefinedMessageKey, int undefinedMessageKeyMapId)
        {
            return ValidateReferencedElement(referencedElement, referencedElementType, ownerElementID, invalidMessageKey,
                invalidMessageKeyMapId, undefinedMessageKey, undefinedMessageKeyMapId, false);
        }

        /// <summary>
        /// Returns the referenced ID when it is valid and 0 otherwise, and records one
        /// notification: the invalid key for an unrecognized ID and the undefined key for null.
        /// When warningOnly is true the notification goes to the warning list, which does not stop
        /// ProcessUserNotifications before calculation.
        /// </summary>
        protected int ValidateReferencedElement(object referencedElement, ModelingElementType referencedElementType,
            int ownerElementID,
            MessageKeys invalidMessageKey, int invalidMessageKeyMapId,
            MessageKeys undefinedMessageKey, int undefinedMessageKeyMapId, bool warningOnly)
        {
            int referencedElementID = 0;

            if (referencedElement != null)
            {
                referencedElementID = (int)referencedElement;

              if (NumericalEngineInput.IsValidElementID(referencedElementType, referencedElementID) == false)
              {
                // With no owner given, the message is attached to the referenced ID itself.
                if (ownerElementID == 0)
                {
                  ownerElementID = referencedElementID;
                }

                if (warningOnly)
                {
                    ValidationWarning(ownerElementID, invalidMessageKey, invalidMessageKeyMapId);
                }
                else
                {
                    ValidationError(ownerElementID, invalidMessageKey, invalidMessageKeyMapId);
                }

                // Callers get 0 so they can tell an unusable reference from a valid one.
                referencedElementID = 0;
              }
            }
            else
            {
                if (warningOnly)
                {
                    ValidationWarning(ownerElementID, undefinedMessageKey, undefinedMessageKeyMapId);
                }
                else
                {
                    ValidationError(ownerElementID, undefinedMessageKey, undefinedMessageKeyMapId);
                }
            }
            return referencedElementID;
        }

        /// <summary>
        /// Adds an error for zero, as judged by MathLibrary.EqualsWithinPrecision with 12 digits,
        /// and for negative values. A value such as -0.5 fails the second test, since -0.5 + 1E-12
        /// is still at or below zero.
        /// </summary>
        protected void ValidateGreaterThanZero(double value, int ownerId,
                     MessageKeys failedMessageKey, int failedMessageKeyMapId)
        {
            if (MathLibrary.EqualsWithinPrecision(value, 0, 12) == true)
            {
                ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
            }

            // With this slack, values above -1E-12 are not flagged by the second test.
            double fudge = 1E-12;

            if (value + fudge <= 0)
            {
                ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
            }
        }

        protected void ValidateGreaterThanZero(int value, int ownerId,
                    MessageKeys failedMessageKey, int failedMessageKeyMapId)
        {
            if (value <= 0)
            {
                ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
            }
        }

        /// <summary>
        /// Inclusive range with 1E-12 of slack on both ends: with a range of 0 to 1,
        /// 1.0000000000005 passes while 1.001 adds an error. At most one error is added per call.
        /// </summary>
        protected void ValidateWithinRange(double value, double minimumValue, double maximumValue, int ownerId,
                    MessageKeys failedMessageKey, int failedMessageKeyMapId)
        {
            double fudge = 1E-12;

            if (value + fudge < minimumValue)
            {
                ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
            }
            else if (value - fudge > maximumValue)
            {
                ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
            }
        }

        /// <summary>
        /// Inclusive on both ends with no tolerance; a value below the minimum or above the maximum
        /// adds one error.
        /// </summary>
        protected void ValidateWithinRange(int value, int minimumValue, int maximumValue, int ownerId,
                    MessageKeys failedMessageKey, int failedMessageKeyMapId)
        {
            if (value < minimumValue)
            {
                ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
            }
            else if (value > maximumValue)
            {
                ValidationError(ownerId, failedMessageKey, failedMessageKeyMapId);
            }
        }

        #endregion

        #region Protected Properties

        protected INumericalEngineInput NumericalEngineInput
        {
            get
            {
                return m_numericalEngineInput;
            }
        }

        /// <summary>
        /// Created on first access, so callers can read Count without a null check.
        /// </summary>
        protected IList<IUserNotification> ValidationErrorUserNotifications
        {
            get
            {
                if (m_validationErrorUserNotifications == null)
                {
                    m_validationErrorUserNotifications = new List<IUserNotification>();
                }

                return m_validationErrorUserNotifications;
            }
        }

        protected IList<IUserNotification> ValidationWarningUserNotifications
        {
            get
            {
                if (m_validationWarningUserNotifications == null)
                {
                    m_validationWarningUserNotifications = new List<IUserNotification>();
                }

                return m_validationWarningUserNotifications;
            }
        }

        #endregion
    }
}
