using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PeldeLor.Core
{
    /// <summary>
    /// A flash image split into sectors: read from an Intel-HEX file or built from read-back
    /// bytes, handed out as 32-byte lines, extended by CRC-16 and lock bytes and written back
    /// as Intel HEX. Each address holds one value; the fill value stands for addresses without data.
    /// </summary>
    public class HexFileInterpreter
    {
        /// <summary>
        /// {address, value} pairs, one per address, sorted by address.
        /// </summary>
        public List<int[]> DataPairs = new List<int[]>();
        /// <summary>
        /// One entry per sector: true once in-sector data was added (file data or AddDataIncCRC).
        /// </summary>
        public bool[] SectorsWritten;
        /// <summary>
        /// Start of each sector's CRC range (the sector start).
        /// </summary>
        public int[] _SectorMinAdressForCRC;
        /// <summary>
        /// Last byte of each sector's appended CRC, set by AppendCRC16().
        /// </summary>
        public int[] _SectorMaxAdressInclCRC;
        /// <summary>
        /// Set by read-outs: true when a sector seems locked; its bytes then read as _LockedStatusByte.
        /// </summary>
        public bool _LockedStatus;
        public byte _LockedStatusByte;

        static readonly IComparer<int[]> ByAdress = Comparer<int[]>.Create((a, b) => a[0].CompareTo(b[0]));
        int[] _SectorStart;
        int[] _SectorLast;
        int _Fill;
        /// <summary>
        /// Lowest and highest data address; GetLineBasedAddresses returns only lines within them.
        /// Recalculated by ReadInFile, AppendCRC16, RemoveSectorEndZeros and by the add and remove
        /// methods when their bool is true.
        /// </summary>
        int _LowestAdress = int.MaxValue;
        int _HighestAdress = -1;

        /// <param name="SectorStart">First address of each sector.</param>
        /// <param name="SectorLastOffset">Last address of each sector minus its start (inclusive).</param>
        /// <param name="Fill">Value returned for addresses without data (its low byte: SP49 passes 0x6969).</param>
        public HexFileInterpreter(int[] SectorStart, int[] SectorLastOffset, int Fill)
        {
            _SectorStart = SectorStart;
            _SectorLast = SectorStart.Select((s, i) => s + SectorLastOffset[i]).ToArray();
            _Fill = Fill & 0xFF;
            SectorsWritten = new bool[SectorStart.Length];
            _SectorMinAdressForCRC = (int[])SectorStart.Clone();
            _SectorMaxAdressInclCRC = new int[SectorStart.Length];
        }

        /// <summary>
        /// Reads an Intel-HEX file (data, EOF, extended segment and extended linear address
        /// records; start address records are skipped). Data outside the sectors is dropped. A
        /// malformed line or a wrong checksum throws.
        /// </summary>
        public void ReadInFile(string FilePath)
        {
            int upper = 0;
            string[] lines = File.ReadAllLines(FilePath);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Trim();
                if (line.Length == 0)
                    continue;
                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0 || !line.Skip(1).All(Uri.IsHexDigit))
                    throw new Exception("Hex file line " + (n + 1) + " is malformed!");
                byte[] rec = new byte[(line.Length - 1) / 2];
                for (int i = 0; i < rec.Length; i++)
                    rec[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
                if (rec.Length != rec[0] + 5 || rec.Sum(b => b) % 256 != 0 || rec[3] > 5 || (rec[3] == 2 || rec[3] == 4) && rec[0] != 2)
                    throw new Exception("Hex file line " + (n + 1) + " has a wrong length, checksum or record type!");
                if (rec[3] == 0)
                    for (int i = 0; i < rec[0]; i++)
                        AddDataIncCRC(upper + rec[1] * 256 + rec[2] + i, rec[4 + i]);
                else if (rec[3] == 1)
                    break;
                else if (rec[3] == 2 || rec[3] == 4)
                    upper = (rec[4] * 256 + rec[5]) << (rec[3] == 2 ? 4 : 16);
            }
            UpdateLowestHighest();
        }

        /// <summary>
        /// Start addresses of the 32-byte aligned lines that hold data.
        /// </summary>
        public int[] GetLineBasedAddresses()
        {
            List<int> lines = new List<int>();
            foreach (int[] p in DataPairs)
                if (p[0] >= _LowestAdress && p[0] <= _HighestAdress && (lines.Count == 0 || lines[lines.Count - 1] != (p[0] & ~31)))
                    lines.Add(p[0] & ~31);
            return lines.ToArray();
        }

        /// <summary>
        /// [line, 0..31] values of the given lines, the fill value where there is no data.
        /// </summary>
        public int[,] GetLineBasedData(int[] LineAdresses)
        {
            int[,] data = new int[LineAdresses.Length, 32];
            for (int l = 0; l < LineAdresses.Length; l++)
                for (int k = 0; k < 32; k++)
                    data[l, k] = ValueAt(LineAdresses[l] + k);
            return data;
        }

        /// <summary>
        /// For each written sector: CRC-16/CCITT from the sector start to its last data byte,
        /// appended high byte first behind that byte; _SectorMaxAdressInclCRC is set to the CRC's
        /// last byte.
        /// </summary>
        public void AppendCRC16()
        {
            for (int s = 0; s < _SectorStart.Length; s++)
                if (SectorsWritten[s])
                {
                    int last = DataPairs.Last(p => p[0] >= _SectorStart[s] && p[0] <= _SectorLast[s])[0];
                    if (last + 2 > _SectorLast[s])
                        throw new Exception("No room for the CRC behind the data of the sector at 0x" + _SectorStart[s].ToString("X") + "!");
                    AppendCRC16(_SectorMinAdressForCRC[s], last, last + 1);
                    _SectorMaxAdressInclCRC[s] = last + 2;
                }
        }

        /// <summary>
        /// CRC-16/CCITT over From..To (inclusive, fill value where there is no data), stored high
        /// byte first at At and At + 1. The fill value is stored where there is no data, so every
        /// line of the range is handed out and written as the CRC counts it.
        /// </summary>
        public void AppendCRC16(int From, int To, int At)
        {
            byte[] data = new byte[To - From + 1];
            for (int i = 0; i < data.Length; i++)
                Store(From + i, data[i] = (byte)ValueAt(From + i));
            ushort crc = crc16_ccitt(0xFFFF, data, data.Length);
            Store(At, crc >> 8);
            Store(At + 1, crc & 0xFF);
            UpdateLowestHighest();
        }

        /// <summary>
        /// Stores a value at any address, also outside the sectors, without marking a sector as
        /// written (lock bytes added after the CRC). FindLowestHighest: recalculate the lowest and
        /// highest data address, so the value's line is handed out by GetLineBasedAddresses.
        /// </summary>
        public void AddDataOutOfRange(int Adress, int Value, bool FindLowestHighest)
        {
            Store(Adress, Value);
            if (FindLowestHighest)
                UpdateLowestHighest();
        }

        /// <summary>
        /// Stores a value inside a sector (dropped outside the sectors) and marks the sector as
        /// written, so AppendCRC16() covers it. FindLowestHighest as in AddDataOutOfRange; read-outs
        /// add byte by byte without it.
        /// </summary>
        public void AddDataIncCRC(int Adress, int Value, bool FindLowestHighest = false)
        {
            for (int s = 0; s < _SectorStart.Length; s++)
                if (_SectorStart[s] <= Adress && Adress <= _SectorLast[s])
                {
                    SectorsWritten[s] = true;
                    AddDataOutOfRange(Adress, Value, FindLowestHighest);
                    return;
                }
        }

        /// <summary>
        /// Removes the value at an address if there is one. FindLowestHighest as in AddDataOutOfRange.
        /// </summary>
        public void RemoveData(int Adress, bool FindLowestHighest)
        {
            int i = Find(Adress);
            if (i >= 0)
                DataPairs.RemoveAt(i);
            if (FindLowestHighest)
                UpdateLowestHighest();
        }

        /// <summary>
        /// Removes the 0x00 values at the end of each sector.
        /// </summary>
        public void RemoveSectorEndZeros()
        {
            for (int s = 0; s < _SectorStart.Length; s++)
            {
                int i = Find(_SectorLast[s] + 1);
                if (i < 0)
                    i = ~i;
                while (--i >= 0 && DataPairs[i][0] >= _SectorStart[s] && DataPairs[i][1] == 0)
                    DataPairs.RemoveAt(i);
            }
            UpdateLowestHighest();
        }

        /// <summary>
        /// The whole image as Intel-HEX lines: data records of up to 16 bytes, extended linear
        /// address records where the upper 16 address bits change, and the EOF record.
        /// </summary>
        public string[] GenerateHexString()
        {
            List<string> lines = new List<string>();
            int upper = 0;
            for (int i = 0; i < DataPairs.Count;)
            {
                int start = DataPairs[i][0];
                if (start >> 16 != upper)
                {
                    upper = start >> 16;
                    lines.Add(HexRecord(0, 4, new byte[] { (byte)(upper >> 8), (byte)upper }));
                }
                List<byte> data = new List<byte>();
                while (i < DataPairs.Count && data.Count < 16 && DataPairs[i][0] == start + data.Count && DataPairs[i][0] >> 16 == upper)
                    data.Add((byte)DataPairs[i++][1]);
                lines.Add(HexRecord(start & 0xFFFF, 0, data.ToArray()));
            }
            lines.Add(HexRecord(0, 1, new byte[0]));
            return lines.ToArray();
        }

        /// <summary>
        /// CRC-16/CCITT, polynomial 0x1021, MSB first, no final XOR.
        /// </summary>
        public static ushort crc16_ccitt(ushort init, byte[] data, int len)
        {
            int crc = init;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i] << 8;
                for (int b = 0; b < 8; b++)
                    crc = ((crc << 1) ^ ((crc & 0x8000) != 0 ? 0x1021 : 0)) & 0xFFFF;
            }
            return (ushort)crc;
        }

        static string HexRecord(int Adress, int Type, byte[] Data)
        {
            List<byte> rec = new List<byte> { (byte)Data.Length, (byte)(Adress >> 8), (byte)Adress, (byte)Type };
            rec.AddRange(Data);
            rec.Add((byte)-rec.Sum(b => b));
            return ":" + BitConverter.ToString(rec.ToArray()).Replace("-", "");
        }

        int Find(int Adress)
        {
            return DataPairs.BinarySearch(new int[] { Adress, 0 }, ByAdress);
        }

        int ValueAt(int Adress)
        {
            int i = Find(Adress);
            return i >= 0 ? DataPairs[i][1] : _Fill;
        }

        void Store(int Adress, int Value)
        {
            int i = Find(Adress);
            if (i >= 0)
                DataPairs[i][1] = Value;
            else
                DataPairs.Insert(~i, new int[] { Adress, Value });
        }

        void UpdateLowestHighest()
        {
            _LowestAdress = DataPairs.Count > 0 ? DataPairs[0][0] : int.MaxValue;
            _HighestAdress = DataPairs.Count > 0 ? DataPairs[DataPairs.Count - 1][0] : -1;
        }
    }
}
