// Stand-in for Netcode for GameObjects' serialisation types (Unity.Netcode): FastBufferWriter/Reader, BufferSerializer,
// IReaderWriter, INetworkSerializable, UserNetworkVariableSerialization; and Unity.Collections' Allocator. In one
// process nothing crosses a wire, so these only hold what is written until it is read back.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Collections
{
    public enum Allocator { Temp, TempJob, Persistent }
}

namespace Unity.Netcode
{
    public class FastBufferWriter
    {
        internal readonly List<string> values = new List<string>();
        public void WriteValueSafe(string s) => values.Add(s);
    }

    public class FastBufferReader
    {
        private readonly List<string> values;
        private int position;
        public FastBufferReader(FastBufferWriter writer, Allocator allocator) { values = new List<string>(writer.values); }
        public void ReadValueSafe(out string s)
        {
            if (position >= values.Count) throw new OverflowException("Reading past the end of the buffer.");
            s = values[position++];
        }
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
