/*
 * Converts the optional positional arguments of a received command into typed values. It returns
 * the default of the requested type whenever an argument is missing, null or cannot be converted.
 */
using POPsAPI.Helper;
using POPsServiceClient;
using POPsServiceClient.Models;
using System;

namespace POPsAPI.Common
{
    public class CommandsReceiver : ICommandReceiver
    {
        /// <summary>
        /// An index at or past the array's end gives default(T). For a Nullable target the
        /// conversion uses the underlying type, so "5" requested as int? becomes 5. Any exception,
        /// including one from a null commandData array, also ends in default(T), so a failed
        /// conversion cannot be told apart from an absent argument.
        /// </summary>
        public T GetOptionalCommandData<T>(object[] commandData, int index, bool useJsonDeseriallizer = false)
        {
            try
            {
                if (commandData.Length > index)
                {
                    var convertType = typeof(T);

                    if (convertType.IsGenericType && convertType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                    {
                        convertType = Nullable.GetUnderlyingType(convertType);
                    }
                    if (commandData[index] == null)
                    {
                        return default(T);
                    }
                    else
                    {
                        if (!useJsonDeseriallizer)
                        {
                            if (convertType.IsEnum)
                            {
                                // Enum.Parse accepts either a member name or a numeric string.
                                return (T)Enum.Parse(convertType, commandData[index].ToString());
                            }
                            else
                            {
                                return (T)Convert.ChangeType(commandData[index], convertType);
                            }
                        }
                        else
                        {
                            // The JSON path deserializes the element's ToString() text into T
                            // itself, not into the unwrapped type.
                            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(commandData[index].ToString());
                        }
                    }
                }
                else
                {
                    return default(T);
                }
            }
            catch
            {
                return default(T);
            }
        }
    }
}
