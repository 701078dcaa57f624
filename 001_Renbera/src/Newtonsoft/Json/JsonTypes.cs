/*
 * Declares the option enums and small interfaces used by the JSON library, the XML converter node
 * abstractions and the LINQ-to-JSON load settings. Most enums are plain choices, but
 * DefaultValueHandling, PreserveReferencesHandling and TypeNameHandling are [Flags] enums whose
 * combined members are bitwise unions of the single ones. Any code that tests these three should
 * use bit checks rather than equality so that combined values still match.
 */
using System;

namespace Newtonsoft.Json
{
    public enum ConstructorHandling
    {
        Default = 0,
        AllowNonPublicDefaultConstructor = 1
    }

    public enum DateFormatHandling
    {
        IsoDateFormat = 0,
        MicrosoftDateFormat = 1
    }

    public enum DateParseHandling
    {
        None = 0,
        DateTime = 1,
        DateTimeOffset = 2
    }

    public enum DateTimeZoneHandling
    {
        Local = 0,
        Utc = 1,
        Unspecified = 2,
        RoundtripKind = 3
    }

    /// <summary>
    /// Flags enum: IgnoreAndPopulate (3) is Ignore (1) | Populate (2), so a bit test for either
    /// member also succeeds on it.
    /// </summary>
    [Flags]
    public enum DefaultValueHandling
    {
        Include = 0,
        Ignore = 1,
        Populate = 2,
        IgnoreAndPopulate = 3
    }

    public enum FloatFormatHandling
    {
        String = 0,
        Symbol = 1,
        DefaultValue = 2
    }

    public enum FloatParseHandling
    {
        Double = 0,
        Decimal = 1
    }

    public enum Formatting
    {
        None = 0,
        Indented = 1
    }

    /// <summary>
    /// Arrays obtained from Rent are meant to go back through Return; Rent only takes a minimum, so
    /// callers should not rely on the exact length of what comes back.
    /// </summary>
    public interface IArrayPool<T>
    {
        T[] Rent(int minimumLength);
        void Return(T[] array);
    }

    /// <summary>
    /// HasLineInfo lets a caller check first, before it relies on LineNumber and LinePosition.
    /// </summary>
    public interface IJsonLineInfo
    {
        bool HasLineInfo();
        int LineNumber { get; }
        int LinePosition { get; }
    }

    internal enum JsonContainerType
    {
        None = 0,
        Object = 1,
        Array = 2,
        Constructor = 3
    }

    public enum MemberSerialization
    {
        OptOut = 0,
        OptIn = 1,
        Fields = 2
    }

    public enum MetadataPropertyHandling
    {
        Default = 0,
        ReadAhead = 1,
        Ignore = 2
    }

    public enum MissingMemberHandling
    {
        Ignore = 0,
        Error = 1
    }

    public enum NullValueHandling
    {
        Include = 0,
        Ignore = 1
    }

    public enum ObjectCreationHandling
    {
        Auto = 0,
        Reuse = 1,
        Replace = 2
    }

    /// <summary>
    /// All (3) is Objects (1) | Arrays (2), so testing for the Objects bit matches both Objects and
    /// All.
    /// </summary>
    [Flags]
    public enum PreserveReferencesHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        All = 3
    }

    public enum ReferenceLoopHandling
    {
        Error = 0,
        Ignore = 1,
        Serialize = 2
    }

    public enum Required
    {
        Default = 0,
        AllowNull = 1,
        Always = 2,
        DisallowNull = 3
    }

    public enum StringEscapeHandling
    {
        Default = 0,
        EscapeNonAscii = 1,
        EscapeHtml = 2
    }

    public enum TypeNameAssemblyFormatHandling
    {
        Simple = 0,
        Full = 1
    }

    /// <summary>
    /// All (3) covers Objects and Arrays only; Auto (4) is a separate bit, so All does not include
    /// Auto, and a value of 5 sets Objects and Auto together.
    /// </summary>
    [Flags]
    public enum TypeNameHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        All = 3,
        Auto = 4
    }
}

namespace Newtonsoft.Json.Converters
{
    /// <summary>
    /// Version can only be read, while Encoding and Standalone can also be set.
    /// </summary>
    internal interface IXmlDeclaration : IXmlNode
    {
        string Version { get; }
        string Encoding { get; set; }
        string Standalone { get; set; }
    }

    internal interface IXmlElement : IXmlNode
    {
        void SetAttributeNode(IXmlNode attribute);
        string GetPrefixOfNamespace(string namespaceUri);
        bool IsEmpty { get; }
    }
}

namespace Newtonsoft.Json.Linq
{
    public enum CommentHandling
    {
        Ignore = 0,
        Load = 1
    }

    public enum DuplicatePropertyNameHandling
    {
        Replace = 0,
        Ignore = 1,
        Error = 2
    }

    public enum LineInfoHandling
    {
        Ignore = 0,
        Load = 1
    }
}
