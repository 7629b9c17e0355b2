/*
 * Builds a library pair on disk for the reader tests. Field and Entry each return the builder so
 * that calls chain. They collect field definitions and, per entry, the data, a deleted flag and
 * field texts. Write then emits the data header and records to .lbd, and the text header and XOR'd
 * entry fields to .lbt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DataFileIO.Tests
{
   /// <summary>
   /// Writes a .lbd/.lbt library pair in the layout that omniclib.cs reads: text header fields
   /// at the AP36_* positions padded with spaces, the .lbt XOR byte at 1023, entries with a
   /// two-byte length and XOR'd field bytes, and data records at headersize + recordSize * index
   /// with the tombstone byte 4 bytes after the data.
   /// </summary>
   internal class LbLibrary
   {
      private const int DataHeaderSize = 1032;   // past 1024, so the library type is read
      private const int TextHeaderSize = 1024;

      /// <summary>
      /// Header values that tests may change before calling Write. The defaults describe a
      /// four-byte, absorbance-over-wavenumbers library.
      /// </summary>
      public string Title = "Solvents";
      public string Company = "Test Lab";
      public string Copyright = "(c) Test Lab";
      public string Version = "4.1";
      public string Comments = "Reference spectra";
      public int Resolution = 4;
      public int DataFormat = 17;   // y axis: absorbance
      public int DataType = 1;      // x axis: wavenumbers
      public int LibType = 0;
      public string RangeStart = "4000.0";
      public string RangeEnd = "400.0";
      public string Spacing = "1.929";
      public int FieldFlag = 0;     // 800, 900 or 1000 marks the extra stored field
      public byte Xor = 0x5A;

      /// <summary>
      /// The three entry lists are parallel, with one element per Entry call at the same index.
      /// </summary>
      private List<KeyValuePair<int, string>> m_fields = new List<KeyValuePair<int, string>>();
      private List<string[]> m_entryFields = new List<string[]>();
      private List<double[]> m_entryData = new List<double[]>();
      private List<bool> m_entryDeleted = new List<bool>();

      public LbLibrary Field(int code, string name)
      {
         m_fields.Add(new KeyValuePair<int, string>(code, name));
         return this;
      }

      /// <summary>
      /// Give fieldTexts one text per Field call, in the same order. A deleted entry is still
      /// written and is only flagged.
      /// </summary>
      public LbLibrary Entry(bool deleted, double[] data, params string[] fieldTexts)
      {
         m_entryDeleted.Add(deleted);
         m_entryData.Add(data);
         m_entryFields.Add(fieldTexts);
         return this;
      }

      /// <summary>
      /// Writes name.lbd and name.lbt into folder and returns the .lbt path.
      /// </summary>
      public string Write(string folder, string name)
      {
         // Every entry is written with the first entry's point count. The 8 extra bytes are the
         // two trailing ints, so 3 points at Resolution 4 give a record of 3 * 4 + 8 = 20 bytes.
         int numPoints = m_entryData[0].Length;
         int recordSize = numPoints * Resolution + 8;
         int deleted = m_entryDeleted.FindAll(d => d).Count;

         byte[] dataHeader = Blank(DataHeaderSize);
         // Put overwrites only its own bytes, so each number ends at the space padding that Blank
         // laid down.
         Put(dataHeader, 0, DataHeaderSize.ToString());
         Put(dataHeader, 8, Company);
         Put(dataHeader, 90, Copyright);
         Put(dataHeader, 172, Title);
         Put(dataHeader, 254, Version);
         // The stored count covers only live entries. For example, three entries with one deleted
         // store "2".
         Put(dataHeader, 278, (m_entryData.Count - deleted).ToString());
         Put(dataHeader, 290, recordSize.ToString());
         Put(dataHeader, 318, DataType.ToString());
         Put(dataHeader, 326, DataFormat.ToString());
         Put(dataHeader, 342, Resolution.ToString());
         Put(dataHeader, 350, numPoints.ToString());
         Put(dataHeader, 358, RangeStart);
         Put(dataHeader, 370, RangeEnd);
         Put(dataHeader, 394, Spacing);
         Put(dataHeader, 418, "0");
         Put(dataHeader, 1004, deleted.ToString());
         // LibType sits past the 1024 bytes of the common header part, inside the larger data
         // header.
         Put(dataHeader, 1024, LibType.ToString());

         using (BinaryWriter lbd = new BinaryWriter(File.Create(Path.Combine(folder, name + ".lbd"))))
         {
            lbd.Write(dataHeader);
            for (int i = 0; i < m_entryData.Count; i++)
            {
               foreach (double v in m_entryData[i])
               {
                  // Resolution picks the width of each value: 1 byte, 2 bytes as ushort, 4 bytes
                  // as float, and 8 bytes as double for any other value.
                  switch (Resolution)
                  {
                     case 1: lbd.Write((byte)v); break;
                     case 2: lbd.Write((ushort)v); break;
                     case 4: lbd.Write((float)v); break;
                     default: lbd.Write(v); break;
                  }
               }
               // A zero int comes first, then the tombstone int, which is 1 for deleted, so the
               // tombstone starts 4 bytes after the data.
               lbd.Write(0);
               lbd.Write(m_entryDeleted[i] ? 1 : 0);
            }
         }

         byte[] textHeader = Blank(TextHeaderSize);
         Put(textHeader, 0, TextHeaderSize.ToString());
         Put(textHeader, 290, Comments);
         // With a FieldFlag the stored count is flag + fields - 1, so 1000 with two fields gives
         // "1001". Otherwise it is just the field count.
         Put(textHeader, 618, (FieldFlag > 0 ? FieldFlag + m_fields.Count - 1 : m_fields.Count).ToString());
         for (int i = 0; i < m_fields.Count; i++)
         {
            // Each field slot is 28 bytes wide, with the code at the slot start and the name 6
            // bytes later.
            Put(textHeader, 624 + 28 * i, m_fields[i].Key.ToString());
            Put(textHeader, 630 + 28 * i, m_fields[i].Value);
         }
         textHeader[1023] = Xor;

         string lbtPath = Path.Combine(folder, name + ".lbt");
         using (FileStream lbt = File.Create(lbtPath))
         {
            lbt.Write(textHeader, 0, textHeader.Length);
            foreach (string[] texts in m_entryFields)
            {
               // Each text is stored as one length byte followed by its Latin-1 bytes.
               List<byte> body = new List<byte>();
               foreach (string text in texts)
               {
                  body.Add((byte)text.Length);
                  body.AddRange(Encoding.Latin1.GetBytes(text));
               }
               // The body's length goes in front, low byte first, and it does not count itself.
               // For example, "Acetone" alone gives 1 + 7 = 8, so the prefix is 08 00.
               body.InsertRange(0, new byte[] { (byte)body.Count, (byte)(body.Count >> 8) });
               foreach (byte b in body)
               {
                  // Every byte, prefix included, is XOR'd with the same key stored at byte 1023.
                  lbt.WriteByte((byte)(b ^ Xor));
               }
            }
         }
         return lbtPath;
      }

      private static byte[] Blank(int size)
      {
         byte[] header = new byte[size];
         Array.Fill(header, (byte)' ');
         return header;
      }

      private static void Put(byte[] header, int pos, string text)
      {
         // Latin-1 gives one byte per character. CopyTo throws if the text runs past the header's
         // end.
         Encoding.Latin1.GetBytes(text).CopyTo(header, pos);
      }
   }
}
