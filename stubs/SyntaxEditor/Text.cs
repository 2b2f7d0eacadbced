// Stand-in for the text model of the commercial syntax-editor control library: documents,
// snapshots, readers, ranges, classification types and the syntax language. It builds and holds
// what it is given; the editor's own work (lexing, parsing, tagging) is not done here.
using System;
using System.Collections.Generic;

namespace ActiproSoftware.Text
{
    public interface ICodeDocument
    {
        Utility.PropertyDictionary Properties { get; }
    }

    public interface ITextSnapshot
    {
        int Length { get; }
        ICodeDocument Document { get; }
        TextSnapshotRange SnapshotRange { get; }
        ITextSnapshotReader GetReader(int offset);
    }

    public interface ITextBufferReader
    {
        bool IsAtEnd { get; }
        int Offset { get; }
        char Read();
        char Peek();
        void ReadReverse();
        string GetSubstring(int offset, int length);
        void Push();
    }

    public interface ITextSnapshotReaderOptions
    {
        int InitialTokenLoadBufferLength { get; set; }
        int DefaultTokenLoadBufferLength { get; set; }
    }

    public interface ITextSnapshotReader
    {
        int Offset { get; }
        bool IsAtSnapshotStart { get; }
        bool IsAtTokenStart { get; }
        Lexing.IToken Token { get; }
        string TokenText { get; }
        ITextSnapshotReaderOptions Options { get; }
        ITextBufferReader BufferReader { get; }
        char PeekCharacterReverse();
        void GoToCurrentTokenStart();
        void GoToPreviousToken();
        Lexing.IToken ReadTokenReverse();
        Lexing.IToken PeekTokenReverse();
    }

    public interface IClassificationType
    {
    }

    public struct TextRange
    {
        /// <summary>
        /// The offset is ignored in this stub, so every TextRange is the same default value; the
        /// library's constructor makes an empty range at that offset.
        /// </summary>
        public TextRange(int offset)
        {
        }
    }

    public struct TextPosition
    {
        public int Line { get; }
        public int Character { get; }

        public TextPosition(int line, int character)
        {
            Line = line;
            Character = character;
        }
    }

    public struct TextPositionRange
    {
        public TextPosition StartPosition { get; }
        public TextPosition EndPosition { get; }

        public TextPositionRange(int startLine, int startCharacter, int endLine, int endCharacter)
        {
            StartPosition = new TextPosition(startLine, startCharacter);
            EndPosition = new TextPosition(endLine, endCharacter);
        }
    }

    public struct TextSnapshotRange
    {
        public int StartOffset { get; }
        public TextPositionRange PositionRange { get; }
        public TextPosition EndPosition => PositionRange.EndPosition;

        public TextSnapshotRange(int startOffset, TextPositionRange positionRange)
        {
            StartOffset = startOffset;
            PositionRange = positionRange;
        }
    }

    /// <summary>
    /// An offset in one snapshot; two are equal when both snapshot and offset are.
    /// </summary>
    public struct TextSnapshotOffset : IEquatable<TextSnapshotOffset>
    {
        public ITextSnapshot Snapshot { get; }
        public int Offset { get; }

        public TextSnapshotOffset(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Offset = offset;
        }

        public bool Equals(TextSnapshotOffset other) => Snapshot == other.Snapshot && Offset == other.Offset;
        public override bool Equals(object obj) => obj is TextSnapshotOffset other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Snapshot, Offset);
        public static bool operator ==(TextSnapshotOffset a, TextSnapshotOffset b) => a.Equals(b);
        public static bool operator !=(TextSnapshotOffset a, TextSnapshotOffset b) => !a.Equals(b);
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class ClassificationType : IClassificationType
    {
        /// <summary>
        /// The key is not kept in this stub, whereas the library's classification type exposes it
        /// as its Key.
        /// </summary>
        public ClassificationType(string key)
        {
        }
    }

    public static class ClassificationTypes
    {
        public static IClassificationType CompilerError { get; } = new ClassificationType("CompilerError");
        public static IClassificationType Identifier { get; } = new ClassificationType("Identifier");
    }

    /// <summary>
    /// A language and the services registered for it, one a type.
    /// </summary>
    public class SyntaxLanguage
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public SyntaxLanguage(string key)
        {
        }

        /// <summary>
        /// Services can only be registered in this stub, since it has no GetService; the library
        /// lets a registered service be looked up by its type.
        /// </summary>
        public void RegisterService<T>(T service)
        {
            services[typeof(T)] = service;
        }
    }
}

namespace ActiproSoftware.Text.Utility
{
    public enum OrderPlacement
    {
        Before,
    }

    public class Ordering
    {
        public Ordering(string key, OrderPlacement placement)
        {
        }
    }

    /// <summary>
    /// Values kept under keys, such as one tagger a document.
    /// </summary>
    public class PropertyDictionary
    {
        public delegate T Creator<T>();

        private readonly Dictionary<object, object> values = new Dictionary<object, object>();

        public T GetOrCreateSingleton<T>(object key, Creator<T> creator)
        {
            if (!values.TryGetValue(key, out object value))
            {
                value = creator();
                values[key] = value;
            }
            return (T)value;
        }
    }
}
