namespace NativeJson
{
    /// <summary>
    /// Type of a JsonObject; NONE is zero, so a default JsonObject is NONE (what a failed lookup
    /// gives).
    /// </summary>
    public enum JsonObjectType
    {
        NONE,
        NULL,
        BOOL,
        INT,
        DOUBLE,
        STRING,
        LIST,
        DICTIONARY
    }
}
