// Stand-in for Netcode for GameObjects' serialisation types (Unity.Netcode): FastBufferWriter/Reader, BufferSerializer,
// IReaderWriter, INetworkSerializable, UserNetworkVariableSerialization; and Unity.Collections' Allocator. In one
// process nothing crosses a wire, so a reader never holds anything.
using System;

namespace Unity.Collections
{
    public enum Allocator { Temp, TempJob, Persistent }
}

namespace Unity.Netcode
{
    public class FastBufferWriter
    {
        /// <summary>
        /// This stub writes nothing, while Netcode's WriteValueSafe appends the string to the
        /// writer's buffer.
        /// </summary>
        public void WriteValueSafe(string s) { }
    }

    public class FastBufferReader
    {
        /// <summary>
        /// Every read throws here, while Netcode's ReadValueSafe reads the string and throws only
        /// past the buffer's end.
        /// </summary>
        public void ReadValueSafe(out string s) => throw new OverflowException("Reading past the end of the buffer.");
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        void SerializeValue<T>(ref T value);
    }

    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private readonly TReaderWriter implementation;
        internal BufferSerializer(TReaderWriter implementation) { this.implementation = implementation; }
        public bool IsReader => implementation.IsReader;
        public void SerializeValue<T>(ref T value) => implementation.SerializeValue(ref value);
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public static class UserNetworkVariableSerialization<T>
    {
        public delegate void WriteValueDelegate(FastBufferWriter writer, in T value);
        public delegate void ReadValueDelegate(FastBufferReader reader, out T value);
        public static WriteValueDelegate WriteValue;
        public static ReadValueDelegate ReadValue;
    }
}
