using System;
using NativeJson;
using Unity.Collections;

namespace NativeJson
{
    /// <summary>
    /// Contains a list of JsonObjects, and a reference to the JSON string this is all sliced from
    /// </summary>
    public struct JsonData : IDisposable
    {
        /// <summary>
        /// native list of json objects
        /// </summary>
        public NativeList<JsonObject> objects;
        /// <summary>
        /// index of the root object in the object array
        /// </summary>
        public int RootID;
        /// <summary>
        /// string where all the json objects of string type reference
        /// </summary>
        public ArrayString jsonStringData;

        /// <summary>
        /// Creates a JsonData struct
        /// </summary>
        /// <param name="objects">list of json objects</param>
        /// <param name="rootId">the index of the root object in the object array</param>
        /// <param name="stringData">string where all the json objects of string type reference</param>
        public JsonData(NativeList<JsonObject> objects, int rootId, ArrayString stringData)
        {
            // Takes ownership of both collections; Dispose frees them together.
            this.objects = objects;
            RootID = rootId;
            this.jsonStringData = stringData;
        }

        /// <summary>
        /// Dispose of native collections owned by the JsonData instance
        /// </summary>
        public void Dispose()
        {
            // Fields are reset to default after disposing, so a second Dispose on the same
            // instance does nothing.
            if (objects.IsCreated)
            {
                objects.Dispose();
                objects = default;
                jsonStringData.Dispose();
                jsonStringData = default;
            }
        }

        /// <summary>
        /// Gets the root object of the json
        /// </summary>
        /// <returns>the root object of the json</returns>
        public JsonObject GetRoot()
        {
            // The root is appended after all its descendants, so RootID is the last index of
            // objects.
            return objects[RootID];
        }
    }
}
