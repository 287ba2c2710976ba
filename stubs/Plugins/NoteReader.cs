// Stand-in for the note-file reader (Evvezo.Data.NoteData, ContentReader.NoteGeneration): the note file is
// a Standard MIDI file read with NAudio.Midi; every note-on becomes a note at its time on the tempo map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evvezo.Data;
using NAudio.Midi;

namespace Evvezo.Data
{
    public class NoteData
    {
        public float timeAppear;
        public int nodeID;
        public NoteData() { }
        public NoteData(float timeAppear, int nodeID) { this.timeAppear = timeAppear; this.nodeID = nodeID; }
        public override string ToString() { return nodeID + "@" + timeAppear; }
    }
}

namespace ContentReader
{
    public enum Difficulty { NORMAL }

    public static class NoteGeneration
    {
        const int DefaultMicrosecondsPerQuarter = 500000; // 120 bpm

        public static void LoadFileContent(byte[] data, Difficulty difficulty, Action<List<NoteData>> onSuccess, Action<string> onError)
        {
            List<NoteData> notes;
            try
            {
                notes = Read(data);
            }
            catch (Exception e)
            {
                if (onError != null) onError("Cannot read the note file: " + e.Message);
                return;
            }
            if (onSuccess != null) onSuccess(notes);
        }

        static List<NoteData> Read(byte[] data)
        {
            if (data == null || data.Length == 0) throw new InvalidDataException("no data");
            MidiFile midi;
            using (var stream = new MemoryStream(data, false))
                midi = new MidiFile(stream, false);
            int ticksPerQuarter = midi.DeltaTicksPerQuarterNote;
            if (ticksPerQuarter <= 0) throw new InvalidDataException("SMPTE time division is not supported");

            var tempos = new List<KeyValuePair<long, int>>();
            var onsets = new List<KeyValuePair<long, int>>();
            for (int track = 0; track < midi.Tracks; track++)
            {
                foreach (MidiEvent e in midi.Events[track])
                {
                    if (e is TempoEvent tempo)
                        tempos.Add(new KeyValuePair<long, int>(e.AbsoluteTime, tempo.MicrosecondsPerQuarterNote));
                    else if (e is NoteOnEvent on && e.CommandCode == MidiCommandCode.NoteOn && on.Velocity > 0)
                        onsets.Add(new KeyValuePair<long, int>(e.AbsoluteTime, on.NoteNumber));
                }
            }
            if (onsets.Count == 0) throw new InvalidDataException("the file has no notes");
            tempos = tempos.OrderBy(t => t.Key).ToList();       // stable: a later event at the same tick wins
            onsets = onsets.OrderBy(n => n.Key).ToList();       // stable: track order within a tick

            var notes = new List<NoteData>(onsets.Count);
            int ti = 0;
            long segmentTick = 0;
            double segmentSeconds = 0, usPerQuarter = DefaultMicrosecondsPerQuarter;
            foreach (var n in onsets)
            {
                while (ti < tempos.Count && tempos[ti].Key <= n.Key)
                {
                    segmentSeconds += (tempos[ti].Key - segmentTick) * usPerQuarter / ticksPerQuarter / 1e6;
                    segmentTick = tempos[ti].Key;
                    usPerQuarter = tempos[ti].Value;
                    ti++;
                }
                double seconds = segmentSeconds + (n.Key - segmentTick) * usPerQuarter / ticksPerQuarter / 1e6;
                notes.Add(new NoteData((float)seconds, n.Value));
            }
            return notes;
        }
    }
}
