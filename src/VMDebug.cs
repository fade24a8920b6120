using System;
using Object = UnityEngine.Object;
using UnityEngine;
using Sirenix.Utilities;

namespace IXRANEX
{
    /// <summary>
    /// Utility with exception handling and warning methods.
    /// Frequently used UnityEditor exception messages in a clickable text format.
    /// </summary>
    public static class VMDebug
    {
        /// <summary>
        /// These log the type name followed by a fixed message key.
        /// </summary>
        public static void InstanceDoesntExist(Type t) => UnityEngine.Debug.LogError(t + " Instance_DoesntExist");

        public static void ErrorInstanceMultipleDispose(Type t) => UnityEngine.Debug.LogError(t + " Instance_MultipleDispose");

        public static void InstanceDestroyedWithoutDispose(Type t) => UnityEngine.Debug.LogError(t + " Instance_DestroyedWithoutDispose");

        /// <summary>
        /// Try/Catch for common Unity Editor exceptions, e.g. NullReferenceException
        /// Log clickable, formatted messages that point to origin GameObject.
        /// </summary>
        public static bool Try(GameObject @object, string fieldName, Action action)
        {
            try
            {
                action();
            }
            catch (NullReferenceException exception)
            {
                // The specific catch must precede the general one, or the code does not compile.
                // SplitPascalCase turns the field name into spaced words.
                Debug.LogError($"{fieldName.SplitPascalCase()} is unassigned. {Environment.NewLine}{exception}", @object);
                return false;
            }
            catch (Exception exception)
            {
                Debug.LogError($"{fieldName.SplitPascalCase()} exception.{Environment.NewLine}{exception}", @object);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Try/Catch for common Unity Editor exceptions, e.g. NullReferenceException
        /// Log clickable, formatted messages that point to origin GameObject.
        /// Appended custom message to end of default message.
        /// </summary>
        public static bool Try(GameObject @object, string fieldName, string message, Action action)
        {
            // Same as the overload above, with message added to the unassigned-field log.
            try
            {
                action();
            }
            catch (NullReferenceException exception)
            {
                Debug.LogError($"{fieldName.SplitPascalCase()} is unassigned. {message} {Environment.NewLine} {exception}", @object);
                return false;
            }
            catch (Exception exception)
            {
                Debug.LogError($"{fieldName.SplitPascalCase()} exception.{Environment.NewLine}{exception}", @object);
                return false;
            }
            return true;
        }
    }
}
