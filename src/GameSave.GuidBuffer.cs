using System.IO;

public static partial class GameSave {
    private partial class GameSaveReadWriteFile {
        /// <summary>
        /// Read and write half: the Guid's sixteen bytes go through the two longs that overlay it,
        /// low long first, so the reader gets back exactly what the writer wrote.
        /// </summary>
        private partial struct GuidBuffer {
            public unsafe GuidBuffer(BinaryReader reader) {
                this = default(GuidBuffer);
                buffer[0] = reader.ReadInt64();
                buffer[1] = reader.ReadInt64();
            }

            public unsafe void WriteToStream(BinaryWriter writer) {
                writer.Write(buffer[0]);
                writer.Write(buffer[1]);
            }
        }
    }
}
