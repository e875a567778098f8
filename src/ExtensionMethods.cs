/*
 * Adds Netcode serialization for MutatorSettings and Setting. Each write puts out only the name
 * string, and each read consumes that string and hands back a new default-constructed value.
 */
using Unity.Netcode;
using UnityEngine;

public static class ExtensionMethods
{
    public static void WriteValueSafe(this FastBufferWriter writer, in MutatorSettings mutatorSettings)
    {
        // Writes the one string that the read below skips.
        writer.WriteValueSafe(mutatorSettings.name);
    }
    /// <summary>
    /// This must stay in step with the write above, reading exactly one string so the buffer
    /// position lines up before the value is discarded.
    /// </summary>
    public static void ReadValueSafe(this FastBufferReader reader, out MutatorSettings mutatorSettings)
    {
        reader.ReadValueSafe(out string _);
        mutatorSettings = new MutatorSettings();
    }
    public static void SerializeValue<TReaderWriter>(this BufferSerializer<TReaderWriter> bufferSerializer, ref MutatorSettings mutatorSettings) where TReaderWriter : IReaderWriter
    {
        if (bufferSerializer.IsReader)
        {
            // A reader gets a fresh instance before the string is serialized into a local that is
            // then dropped.
            mutatorSettings = new MutatorSettings();
        }
        // The same one string as the write and read above; a reader throws it away.
        string name = bufferSerializer.IsReader ? "" : mutatorSettings.name;
        bufferSerializer.SerializeValue(ref name);
    }

    public static void WriteValueSafe(this FastBufferWriter writer, in Setting setting)
    {
        writer.WriteValueSafe(setting.name);
    }
    /// <summary>
    /// This mirrors the MutatorSettings read: one string is consumed and ignored, and a new Setting
    /// is returned.
    /// </summary>
    public static void ReadValueSafe(this FastBufferReader reader, out Setting setting)
    {
        reader.ReadValueSafe(out string _);
        setting = new Setting();
    }
    public static void SerializeValue<TReaderWriter>(this BufferSerializer<TReaderWriter> bufferSerializer, ref Setting setting) where TReaderWriter : IReaderWriter
    {
        if (bufferSerializer.IsReader)
        {
            setting = new Setting();
        }
        string name = bufferSerializer.IsReader ? "" : setting.name;
        bufferSerializer.SerializeValue(ref name);
    }
}
