/*
 * Deep-copies an object through a Newtonsoft.Json round trip, so only what JSON.NET serializes
 * reaches the copy.
 */
using Newtonsoft.Json;
namespace IxvaTra.Entities.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>A deep copy through JSON.</summary>
        public static T Clone<T>(this T source) =>
            JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
    }
}
