/*
 * Parses JSON text into a flat list of JsonObject descriptors plus a buffer of decoded string
 * characters, all in native memory. ReadJsonData resets the cursor state and calls ReadObject,
 * which dispatches on the next character to the dictionary, array, string, number or literal
 * readers. Containers recurse back into ReadObject and buffer their children in a temporary list,
 * appending them to objects only when they close. Children therefore sit contiguously and before
 * their parent, and the root is added last. Every Add also takes the next ID, which keeps each
 * object's ID equal to its index in objects.
 */
using System;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Json reader (parser) designed to deal with values of type ArrayString instead of System.String.
/// System.String can still be used as input to ReadJsonData, but it's recommended to convert it to an
///  ArrayString outside of time sensitive places, and use ArrayString so that any individual string can then be <br />
///  quickly parsed into it's underlying value without creating tons of intermediate string instances.
/// </summary>
namespace NativeJson
{
    /// <summary>
    /// A stream based JSON reader that has been optimized for use with a source JSON string of type ArrayString and
    /// avoids allocations on the C# heap entirely.
    /// </summary>
    public struct JsonReader
    {
        NativeList<JsonObject> objects;
        int RootID;
        ArrayString jsonStringData;
        /// <summary>
        /// Decoded string characters; STRING objects hold an offset and length into this buffer,
        /// not into the input text, because escapes change the length.
        /// </summary>
        NativeList<ushort> jsonStringOutput;
        /// <summary>
        /// Cursor into the input shared by every read method; each leaves it just past what it
        /// consumed.
        /// </summary>
        int readIndex;
        int nextObjectID;

        /// <summary>
        /// Reads an entire JSON data object from a JSON string of type ArrayString
        /// </summary>
        /// <param name="jsonString">a JSON string stored as a C NativeArray/NativeString</param>
        /// <returns>a JsonData object containing the JSON objects
        /// (and references to strings in the jsonString param)</returns>
        public JsonData ReadJsonData(ArrayString jsonString)
        {
            // The reader takes ownership of jsonString: the finally block below disposes it
            // whether parsing succeeds or fails, so the caller must not use or dispose it
            // afterwards.
            jsonStringData = jsonString;
            // Each input character yields at most one decoded character, so the input length is
            // enough capacity for all strings.
            jsonStringOutput = new NativeList<ushort>(jsonStringData.Length, Allocator.Persistent);
            objects = new NativeList<JsonObject>(Allocator.Persistent);
            RootID = -1;
            readIndex = 0;
            nextObjectID = 0;
            SkipWhitespace();
            try
            {
                // Example: for {"a":1,"b":[2]} the inner list's element is appended first (index
                // 0). The dict's keys a and b follow (1, 2), then its values 1 and the list (3,
                // 4), and the root last at 5, so RootID is 5.
                var rootObj = ReadObject();
                rootObj.ID = nextObjectID;
                RootID = nextObjectID;
                nextObjectID++;
                objects.Add(rootObj);
            }
            catch
            {
                // Both native lists created above are released before the exception propagates;
                // the finally block still disposes the input.
                jsonStringOutput.Dispose();
                objects.Dispose();
                throw;
            }
            finally
            {
                jsonStringData.Dispose();
                jsonStringData = default;
            }
            try
            {
                // STRING objects index into this ArrayString built from the decoded buffer; the
                // buffer itself is disposed in the finally block once the JsonData exists.
                return new JsonData(objects, RootID, new ArrayString(jsonStringOutput, Allocator.Persistent));
            }
            finally
            {
                jsonStringOutput.Dispose();
            }
        }

        public JsonData ReadJsonData(string str)
        {
            // This temporary ArrayString is disposed by the overload it is passed to.
            var nativeStr = new ArrayString(str, Allocator.Persistent);
            return ReadJsonData(nativeStr);
        }

        private JsonObject ReadObject()
        {
            // Dispatches on one character: numbers may start with any IsNumberChar character, and
            // the literals must match in full through TryRead.
            char c = jsonStringData[readIndex];
            if (c == '{')
            {
                return ReadDictionary();
            }
            else if (c == '[')
            {
                return ReadArray();
            }
            else if (c == '"')
            {
                return ReadString();
            }
            else if (IsNumberChar(c))
            {
                JsonObjectType ot;
                double number = ReadNumber(out ot);
                return new JsonObject(ot, number);
            }
            else if (TryRead("true"))
            {
                return new JsonObject(JsonObjectType.BOOL, true);
            }
            else if (TryRead("false"))
            {
                return new JsonObject(JsonObjectType.BOOL, false);
            }
            else if (TryRead("null"))
            {
                return new JsonObject(JsonObjectType.NULL);
            }
            else
            {
                // The message shows at most 30 input characters starting at the failing offset.
                throw new System.Exception("Unhandled object type in JSON: " + jsonStringData.GetSlice(readIndex, Mathf.Min(30, jsonStringData.Length - readIndex)));
            }
        }

        private JsonObject ReadDictionary()
        {
            var obj = new JsonObject(JsonObjectType.DICTIONARY);
            Expect("{");
            SkipWhitespace();
            // An empty dictionary keeps startRefId -1 and numRefs 0.
            if (TryRead("}"))
            {
                return obj;
            }
            // Children are held here because nested containers append their own children to
            // objects while ReadObject runs; buffering keeps this dictionary's entries contiguous.
            var list = new NativeList<JsonObject>(Allocator.Temp);
            try
            {
                do
                {
                    SkipWhitespace();
                    var key = ReadString();
                    Expect(key.objectType == JsonObjectType.STRING, "dict key");
                    SkipWhitespace();
                    Expect(":");
                    SkipWhitespace();
                    var val = ReadObject();
                    list.Add(key);
                    list.Add(val);
                    SkipWhitespace();
                }
                while (TryRead(","));
                // A trailing comma fails before reaching this, because after the comma ReadString
                // expects an opening quote.
                Expect("}");
            }
            catch (Exception)
            {
                list.Dispose();
                throw;
            }

            // Keys go first and values after them, so entry i has its key at startRefId + i and
            // its value at startRefId + i + numRefs, the layout JsonObject's lookups use.
            obj.startRefId = nextObjectID;
            obj.numRefs = list.Length / 2;

            for (int i = 0; i < list.Length; i += 2)
            {
                var key = list[i];
                key.ID = nextObjectID;
                nextObjectID++;
                objects.Add(key);
            }
            for (int i = 1; i < list.Length; i += 2)
            {
                var val = list[i];
                val.ID = nextObjectID;
                nextObjectID++;
                objects.Add(val);
            }
            list.Dispose();
            return obj;
        }

        private JsonObject ReadArray()
        {
            var obj = new JsonObject(JsonObjectType.LIST);
            Expect("[");
            SkipWhitespace();
            if (TryRead("]"))
            {
                return obj;
            }
            // Same buffering as dictionaries; elements end up at startRefId through startRefId +
            // numRefs - 1.
            var list = new NativeList<JsonObject>(Allocator.Temp);
            try
            {
                do
                {
                    SkipWhitespace();
                    var item = ReadObject();
                    list.Add(item);
                    SkipWhitespace();
                }
                while (TryRead(","));
                Expect("]");
            }
            catch (Exception exc)
            {
                list.Dispose();
                throw exc;
            }

            obj.startRefId = nextObjectID;
            obj.numRefs = list.Length;
            for (int i = 0; i < list.Length; i++)
            {
                var item = list[i];
                item.ID = nextObjectID;
                nextObjectID++;
                objects.Add(item);
            }
            list.Dispose();
            return obj;
        }

        private JsonObject ReadString()
        {
            var obj = new JsonObject(JsonObjectType.STRING);
            Expect("\"");
            // Strings are written back to back in the order they are read, each starting at the
            // current end of the decoded buffer.
            int beginRefId = jsonStringOutput.Length;
            while (readIndex < jsonStringData.Length)
            {
                char c = jsonStringData[readIndex];
                if (c == '\\')
                {
                    // Skips the backslash to read the escaped character; the readIndex++ at the
                    // loop end then moves past it.
                    readIndex++;
                    c = jsonStringData[readIndex];
                    // \n, \t, \b and \f become their control characters, \r is dropped and \uXXXX
                    // becomes one UTF-16 code unit. Any other escaped character is kept as is, so
                    // \" yields a quote and \\ a backslash.
                    switch (c)
                    {
                        case 'n':
                            jsonStringOutput.Add('\n');
                            break;
                        case 'r':
                            break;
                        case 't':
                            jsonStringOutput.Add('\t');
                            break;
                        case 'b':
                            jsonStringOutput.Add('\b');
                            break;
                        case 'f':
                            jsonStringOutput.Add('\f');
                            break;
                        case 'u':
                            jsonStringOutput.Add(ReadUnicodeEscape());
                            break;
                        default:
                            jsonStringOutput.Add(c);
                            break;
                    }
                }
                else if (c == '"')
                {
                    // The closing quote is left for the Expect below to consume; if the input ends
                    // first, that Expect throws.
                    break;
                }
                else
                {
                    jsonStringOutput.Add(c);
                }
                readIndex++;
            }
            Expect("\"");
            var endRefId = jsonStringOutput.Length;
            // Length counts decoded characters: the four source characters a\nb give 3.
            var refLength = endRefId - beginRefId;
            obj.startRefId = beginRefId;
            obj.numRefs = refLength;
            return obj;
        }

        private ushort ReadUnicodeEscape()
        {
            // Reads the four hex digits after \u, leaving readIndex on the last one.
            int code = 0;
            for (int i = 0; i < 4; i++)
            {
                readIndex++;
                char h = jsonStringData[readIndex];
                int d = (h >= '0' && h <= '9') ? h - '0'
                    : (h >= 'a' && h <= 'f') ? h - 'a' + 10
                    : (h >= 'A' && h <= 'F') ? h - 'A' + 10
                    : -1;
                Expect(d >= 0, "hex digit");
                code = code * 16 + d;
            }
            return (ushort)code;
        }

        private void Expect(string expectedStr)
        {
            if (!TryRead(expectedStr))
            {
                // readIndex has not moved here, since TryRead only advances on a full match, so
                // the offset points at the mismatch.
                Expect(false, expectedStr);
            }
        }

        private void Expect(bool condition, string message = null)
        {
            if (!condition)
            {
                // Messages read "Unexpected token at offset N" or "Expected X at offset N".
                if (message == null) message = "Unexpected token";
                else message = "Expected " + message;
                message = message + " at offset " + readIndex;
                throw new Exception(message);
            }
        }

        private static bool IsNumberChar(char c)
        {
            // Used both to detect and to scan numbers, so any order of these characters passes;
            // "1-2" scans as one token and TryParseDouble rejects it.
            bool isNumber = ((c >= '0' && c <= '9') || c == '.' || c == '-' || c == '+' || c == 'e' || c == 'E');
            return isNumber;
        }

        private void SkipWhitespace()
        {
            while (readIndex < jsonStringData.Length)
            {
                char c = jsonStringData[readIndex];
                // Only these four characters are skipped, the same set TryParseDouble trims.
                if (c == ' ' || c == '\t' || c == '\n' || c == '\r') readIndex++;
                else break;
            }
        }


        private bool TryRead(string textToRead)
        {
            // Checking the length first keeps every comparison inside the input; on any mismatch
            // readIndex is unchanged.
            if (readIndex + textToRead.Length > jsonStringData.Length) return false;
            for (int i = 0; i < textToRead.Length; i++)
            {
                if (textToRead[i] != jsonStringData[readIndex + i]) return false;
            }
            readIndex += textToRead.Length;
            return true;
        }

        private double ReadNumber(out JsonObjectType ot)
        {
            int startIndex = readIndex;
            bool isDouble = false;
            while (readIndex < jsonStringData.Length)
            {
                char c = jsonStringData[readIndex];
                // The type depends only on seeing '.', 'e' or 'E': "12" is INT, while "1e2" and
                // "1.0" are DOUBLE.
                if (c == '.') isDouble = true;
                if (c == 'e' || c == 'E') isDouble = true;

                if (IsNumberChar(c))
                {
                    // ok
                }
                else
                {
                    // not ok
                    break;
                }
                readIndex++;
            }
            // For INT, the JsonObject constructor also stores the rounded value in numRefs, which
            // is where GetInt reads it.
            ot = isDouble ? JsonObjectType.DOUBLE : JsonObjectType.INT;
            var slice = jsonStringData.GetSlice(startIndex, readIndex - startIndex);
            // A slice the stricter TryParseDouble rejects becomes an exception, which the
            // enclosing readers' catch blocks unwind.
            if (NativeArrayStringExtensions.TryParseDouble(slice, out var val))
            {
                return val;
            }
            throw new System.Exception("Failed to parse number value");
        }
    }
}
