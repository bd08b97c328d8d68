// Stand-in for the gateway's session recorder: it writes what the gateway forwards to a viewer
// into a recording file, in the layout that the disk transport (005, AsfRecordingFileStream)
// reads. Layout, little endian:
//   header (32 bytes): FileType u16, Version u32, MinVersion u32, RootNodePos u32, SlotsPerNode u32,
//     NodeSize u32, ElapsedTime u32 (ms), Levels u32, ActualProtocol u16;
//   records: time u32 (ms from the start), then one AsfFrame;
//   index nodes (NodeSize bytes each): Level u8, NumberOfSlots u8, SlotsPerNode x (Pos u32, Time u32).
// Level-0 slots point at the records where the display medium starts (the places a seek may
// begin), higher levels at their child nodes; the root is at RootNodePos, Levels counts levels.
using System;
using System.Collections.Generic;
using System.IO;

namespace Proxy.Mono.Transport.PrxNetClient.Asf
{
    public class AsfRecordingWriter : IDisposable
    {
        public const ushort FileType = 0x5250;
        public const int HeaderSize = 32;
        public const int SlotsPerNode = 4;

        private readonly BinaryWriter writer;
        private readonly ushort actualProtocol;
        private readonly List<KeyValuePair<uint, uint>> startSlots = new List<KeyValuePair<uint, uint>>();
        private uint lastTime;
        private bool closed;

        public AsfRecordingWriter(Stream file, ushort actualProtocol = 162)
        {
            writer = new BinaryWriter(file);
            this.actualProtocol = actualProtocol;
            writer.Write(new byte[HeaderSize]);
        }

        public void Write(uint time, AsfFrame frame)
        {
            if (frame.Message == AsfMessage.MediumStart && frame.Medium == MediumType.DISPLAY)
                startSlots.Add(new KeyValuePair<uint, uint>((uint)writer.BaseStream.Position, time));
            lastTime = Math.Max(lastTime, time);
            writer.Write(time);
            writer.Write(frame.ToArray());
        }

        /// <summary>
        /// Ends the session at the given time (or at the last record's): writes the end record,
        /// the index and the header.
        /// </summary>
        public void Close(uint? length = null)
        {
            if (closed)
                return;
            closed = true;
            uint elapsed = length ?? lastTime;
            Write(elapsed, AsfFrame.Create(AsfMessage.EndOfSession));

            uint levels = 0, root = 0;
            List<KeyValuePair<uint, uint>> slots = startSlots;
            while (slots.Count > 0)
            {
                var parents = new List<KeyValuePair<uint, uint>>();
                for (int i = 0; i < slots.Count; i += SlotsPerNode)
                {
                    parents.Add(new KeyValuePair<uint, uint>((uint)writer.BaseStream.Position, slots[i].Value));
                    int n = Math.Min(SlotsPerNode, slots.Count - i);
                    writer.Write((byte)levels);
                    writer.Write((byte)n);
                    for (int j = 0; j < SlotsPerNode; j++)
                    {
                        writer.Write(j < n ? slots[i + j].Key : 0u);
                        writer.Write(j < n ? slots[i + j].Value : 0u);
                    }
                }
                levels++;
                root = parents[0].Key;
                slots = parents.Count > 1 ? parents : new List<KeyValuePair<uint, uint>>();
            }

            writer.Seek(0, SeekOrigin.Begin);
            writer.Write(FileType);
            writer.Write(1u);
            writer.Write(1u);
            writer.Write(root);
            writer.Write((uint)SlotsPerNode);
            writer.Write((uint)(2 + SlotsPerNode * 8));
            writer.Write(elapsed);
            writer.Write(levels);
            writer.Write(actualProtocol);
            writer.Flush();
        }

        public void Dispose()
        {
            Close();
            writer.Dispose();
        }
    }
}
