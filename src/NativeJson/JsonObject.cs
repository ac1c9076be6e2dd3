using System;
using System.Text;

namespace NativeJson
{
    /// <summary>
    /// Lightweight json object descriptor designed for use with native memory
    /// </summary>
    public struct JsonObject
    {
        /// <summary>
        /// optionally used for an id you could assign to this object for lookup later
        /// </summary>
        public int ID;
        /// <summary>
        /// type of json object
        /// </summary>
        public JsonObjectType objectType;
        /// <summary>
        /// for dict, list, strings -- the object that references other objects
        /// Used as index into objects list for references to objects.
        /// Used as index into jsonStringData for references to a part of the json string
        /// </summary>
        public int startRefId;
        /// <summary>
        /// for dict, list, strings -- the number of references to objects that follow.
        /// </summary>
        public int numRefs;
        /// <summary>
        /// for num and bool -- a constant value
        /// </summary>
        public double val;


        /// <summary>
        /// Creates a new JsonObject
        /// </summary>
        /// <param name="t">type of json object</param>
        public JsonObject(JsonObjectType t)
        {
            // -1 marks no referenced range. Empty dicts and lists keep it, with numRefs 0.
            this.objectType = t;
            this.ID = -1;
            this.startRefId = -1;
            this.numRefs = 0;
            this.val = 0;
        }

        /// <summary>
        /// Creates a new JsonObject
        /// </summary>
        /// <param name="t">type of json object</param>
        /// <param name="key">for dict, list, strings -- the object or string that this object references</param>
        /// <param name="val">for dict, list, strings -- the number of references that follow</param>
        public JsonObject(JsonObjectType t, int key, int val)
        {
            this.objectType = t;
            this.ID = -1;
            startRefId = key;
            numRefs = val;
            this.val = 0;
        }

        /// <summary>
        /// Creates a new JsonObject
        /// </summary>
        /// <param name="t">type of json object</param>
        /// <param name="val">bool value</param>
        public JsonObject(JsonObjectType t, bool val)
        {
            this.objectType = t;
            this.ID = -1;
            this.startRefId = -1;
            this.numRefs = 0;
            // Booleans are stored as 1 or 0 in val. GetBool treats any nonzero val as true.
            this.val = val ? 1 : 0;
        }

        /// <summary>
        /// Creates a new JsonObject
        /// </summary>
        /// <param name="t">type of json object</param>
        /// <param name="val">double value</param>
        public JsonObject(JsonObjectType t, double val)
        {
            this.objectType = t;
            this.ID = -1;
            this.startRefId = -1;
            // INT objects keep a rounded copy in numRefs so GetInt needs no conversion. Math.Round
            // rounds halves to even. Beyond the int range the cast result is unspecified, while
            // val keeps the full number.
            if (t == JsonObjectType.INT)
            {
                this.numRefs = (int)Math.Round(val);
            }
            else
            {
                this.numRefs = 0;
            }
            this.val = val;
        }

        /// <summary>
        /// Gets the string value from this object
        /// </summary>
        /// <param name="stringData">the string data of the JsonData instance</param>
        /// <returns>the string value</returns>
        public ArrayString.Slice GetString(ArrayString stringData)
        {
            // Meaningful only for STRING objects, whose startRefId and numRefs are an offset and
            // length in the unescaped string data.
            return stringData.GetSlice(startRefId, numRefs);
        }

        /// <summary>
        /// Gets the double value from this object
        /// </summary>
        /// <returns>the double value</returns>
        public double GetDouble()
        {
            return val;
        }

        /// <summary>
        /// Gets the integer value from this object
        /// </summary>
        /// <returns>the integer value</returns>
        public int GetInt()
        {
            // Reads numRefs, so only INT objects give their number here. A DOUBLE gives 0, and a
            // string, list or dict gives its length.
            return this.numRefs;
        }

        /// <summary>
        /// Gets the bool value from this object
        /// </summary>
        /// <returns>the bool value</returns>
        public bool GetBool()
        {
            return val != 0;
        }

        /// <summary>
        /// Get the length of this array or dictionary
        /// </summary>
        /// <returns>the length</returns>
        public int Length => numRefs;

        /// <summary>
        /// whether this dict has a key
        /// </summary>
        /// <param name="data">the JsonData instance this object belongs to</param>
        /// <param name="key">the string key to look for</param>
        /// <returns>true if this dict has the given key</returns>
        public bool HasKey(JsonData data, string key)
        {
            // Linear scan over the key block startRefId..startRefId+numRefs-1, which only holds
            // keys on a dict.
            int keyCount = numRefs;
            for (int i = 0; i < keyCount; i++)
            {
                var str = data.objects[startRefId + i].GetString(data.jsonStringData);
                if (str.Equals(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the value in a dict by string key
        /// </summary>
        /// <param name="data">the JsonData instance</param>
        /// <param name="key">the string key to look up in the dict</param>
        /// <returns>the value</returns>
        public JsonObject GetValue(JsonData data, string key)
        {
            int keyCount = numRefs;
            for (int i = 0; i < keyCount; i++)
            {
                var str = data.objects[startRefId + i].GetString(data.jsonStringData);
                if (str.Equals(key))
                {
                    // Values sit Length entries after their keys, so key i maps to
                    // startRefId+i+Length. With duplicate keys the first wins.
                    return data.objects[startRefId + i + Length];
                }
            }
            // key did not exist
            return new JsonObject(JsonObjectType.NONE);
        }

        /// <summary>
        /// Gets the value in a dict by string key
        /// </summary>
        /// <param name="data">the JsonData instance</param>
        /// <param name="key">the string key to look up in the dict</param>
        /// <returns>the value</returns>
        public bool TryGetValue(JsonData data, string key, out JsonObject obj)
        {
            int keyCount = numRefs;
            for (int i = 0; i < keyCount; i++)
            {
                var str = data.objects[startRefId + i].GetString(data.jsonStringData);
                if (str.Equals(key))
                {
                    obj = data.objects[startRefId + i + Length];
                    return true;
                }
            }
            // key did not exist
            obj = new JsonObject();
            return false;
        }

        /// <summary>
        /// Gets the key from this dict
        /// </summary>
        /// <param name="data">the JsonData instance</param>
        /// <param name="index">the index</param>
        /// <returns>the key object</returns>
        public JsonObject GetKey(JsonData data, int index)
        {
            // There is no check against Length. index must be in 0..Length-1, or this reads
            // another object's entry.
            return data.objects[startRefId + index];
        }

        /// <summary>
        /// Gets the value in a dict by index
        /// </summary>
        /// <param name="data">the JsonData instance</param>
        /// <param name="index">the index of the entry</param>
        /// <returns>the value object</returns>
        public JsonObject GetValue(JsonData data, int index)
        {
            // Value i of a dict is at startRefId+i+Length. index is not checked against Length.
            return data.objects[startRefId + index + Length];
        }

        /// <summary>
        /// Gets an element from this list
        /// </summary>
        /// <param name="data">the JsonData instance</param>
        /// <param name="index">the index</param>
        /// <returns>the object at the index</returns>
        public JsonObject GetElement(JsonData data, int index)
        {
            // On a dict, indices below Length return keys, and Length..2*Length-1 return values.
            return data.objects[startRefId + index];
        }

        /// <summary>
        /// gets the ith element of this list or dictionary
        /// </summary>
        /// <param name="index">the index of the dictionary key (or list element) to get</param>
        public int this[int index] => startRefId + index;

        /// <summary>
        /// Gets the dict value by string key name
        /// </summary>
        /// <param name="data">the JsonData object</param>
        /// <param name="key">the key of the dict entry</param>
        /// <returns>the value of the dict entry</returns>
        public JsonObject this[JsonData data, string key] => GetValue(data, key);

        /// <summary>
        /// gets the element of the list by index
        /// </summary>
        /// <param name="index">the index of the list element to get</param>
        public JsonObject this[JsonData data, int index] => GetElement(data, index);

        /// <summary>
        /// true if none type
        /// </summary>
        public bool IsNone => (objectType == JsonObjectType.NONE);

        /// <summary>
        /// true if int type
        /// </summary>
        public bool IsInt => (objectType == JsonObjectType.INT);

        /// <summary>
        /// true if double type
        /// </summary>
        public bool IsDouble => (objectType == JsonObjectType.DOUBLE);

        /// <summary>
        /// true if dictionary type
        /// </summary>
        public bool IsDict => (objectType == JsonObjectType.DICTIONARY);

        /// <summary>
        /// ture if list type
        /// </summary>
        public bool IsList => (objectType == JsonObjectType.LIST);

        /// <summary>
        /// true of string type
        /// </summary>
        public bool IsString => (objectType == JsonObjectType.STRING);

        /// <summary>
        /// true if bool type
        /// </summary>
        public bool IsBool => objectType == JsonObjectType.BOOL;

        /// <summary>
        /// true if null type
        /// </summary>
        public bool IsNull => objectType == JsonObjectType.NULL;

        /// <summary>
        /// true if null or none
        /// </summary>
        public bool IsNoneOrNull => IsNone || IsNull;


        /// <summary>
        /// Debug to string "JsonObject_DOUBLE 12.223" etc
        /// </summary>
        /// <returns>the string</returns>
        public override string ToString()
        {
            // The position of the default label does not matter, because cases are matched by
            // value.
            switch (objectType)
            {
                case JsonObjectType.NONE: return "JsonObject_NONE";
                default: return "JsonObject_invalid";
                case JsonObjectType.NULL: return "JsonObject_NULL";
                case JsonObjectType.BOOL: return "JsonObject_BOOL " + GetBool();
                case JsonObjectType.DOUBLE: return "JsonObject_DOUBLE " + GetDouble();
                case JsonObjectType.INT: return "JsonObject_INT " + GetInt();
                case JsonObjectType.LIST: return "JsonObject_LIST " + Length + " " + startRefId;
                case JsonObjectType.DICTIONARY: return "JsonObject_DICTIONARY " + Length + " " + startRefId;
                case JsonObjectType.STRING:
                    return "JsonObject_STRING " + startRefId + " " + numRefs;
            }
        }

        /// <summary>
        /// Debug to string, references into the JsonData string to show actual parsed values in the json
        /// </summary>
        /// <param name="data">the JsonData</param>
        /// <returns>the string description</returns>
        public string ToString(JsonData data)
        {
            switch (objectType)
            {
                case JsonObjectType.NONE:
                case JsonObjectType.DOUBLE:
                case JsonObjectType.INT:
                case JsonObjectType.BOOL:
                case JsonObjectType.NULL:
                // Scalars and NONE need no string data, so they use the plain ToString.
                default: return this.ToString();
                case JsonObjectType.LIST:
                    StringBuilder sb = new StringBuilder();
                    sb.Append("JsonObject_LIST ");
                    // Recurses into nested containers. A comma also follows the last item.
                    for (int i = 0; i < Length; i++)
                    {
                        sb.Append(GetElement(data, i).ToString(data));
                        sb.Append(',');
                    }
                    return sb.ToString();
                case JsonObjectType.DICTIONARY:
                    StringBuilder sb2 = new StringBuilder();
                    sb2.Append("JsonObject_DICTIONARY ");
                    sb2.Append(Length);
                    sb2.Append(' ');
                    for (int i = 0; i < Length; i++)
                    {
                        sb2.Append(GetElement(data, i).ToString(data));
                        sb2.Append("->");
                        // Keys are at i and their values at i + Length.
                        sb2.Append(GetElement(data, i + Length).ToString(data));
                        sb2.Append(',');
                    }
                    return sb2.ToString();
                case JsonObjectType.STRING:
                    return "JsonObject_STRING " + data.jsonStringData.GetSlice(startRefId, numRefs).ToString();
            }
        }
    }
}
