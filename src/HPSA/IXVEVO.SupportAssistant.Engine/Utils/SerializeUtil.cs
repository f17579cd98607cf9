using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Web.Script.Serialization;

namespace IXVEVO.SupportAssistant.Engine.Utils
{
    /// <summary>
    /// class for serializing and deserializing data objects to and from JSON format
    /// </summary>
    public static class SerializeUtil
    {
        /// <summary>
        /// Serialize will serialize the object to json
        /// </summary>
        /// <param name="t">object to be serialized</param>
        /// <returns>serialized string</returns>
        public static string Serialize<T>(T t)
        {
            try
            {
                if (t == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Input object is null in Serialize");
                    }
                    return string.Empty;
                }

                return new JavaScriptSerializer().Serialize(t);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Serialize: " + e.Message);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Deserialize will deserialize the json to the object
        /// </summary>
        /// <param name="input">input string to be deserialized</param>
        /// <returns>the deserialized object transformed to the inputted type</returns>
        public static T Deserialize<T>(string input) where T : class
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Input string is empty in Deserialize");
                    }

                    return default(T);
                }

                return new JavaScriptSerializer().Deserialize<T>(input);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Deserialize: " + e.Message);
                }

                return default(T);
            }
        }
    }
}
