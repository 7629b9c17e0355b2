/*
 * Reads an Omnic spectral library that is stored as a pair of files with the same base name: entry
 * records in the lbt file and spectral data in the lbd file. Open loads a header from both streams
 * and keeps both streams open. GetFirstEntry, then GetNextEntry, walk the lbt records in order,
 * using each record's two-byte length prefix to find the next one. They build a spectrum for each
 * slot from the lbd data and skip slots marked deleted. Because the streams, header, next position
 * and slot number are shared, GetFirstEntry must follow Open before GetNextEntry is called. The
 * group-reader members open a private scanner to list titles or load every entry, and close it in
 * a finally block.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using DataFileInterfaces;

using OmnicSpecifics;
using DataContainers;
using NorleriaDefines;

namespace DataFileIO
{
   /// <summary>
   /// LbScanner is used to open a .lbt(metadata) and .lbd(data) pair of files for reading.   Files are opened
   /// using the open method, then the first spectrum in the file is retrieved using the .first method, and
   /// subsequent spectra are retrieved using the .next method.    An immutable spectrum is returned.  
   /// 
   /// After a file has been closed with close() a different file can be opened for reading simply by using
   /// the open() method again.
   /// </summary>

   [NorleriaPlugin]
   public class LbScanner : IDataLibFileReader, IDataGroupFileReader, IDataFileIOCommon
   {
      /// <summary>
      /// The lbd data stream. Spectra are located in it by slot index, so it is only rewound here,
      /// never stepped through.
      /// </summary>
      FileStream m_fsDtData;
      /// <summary>
      /// The lbt record stream, which is read sequentially by following the length prefixes.
      /// </summary>
      FileStream m_fsTxData;
      /// <summary>
      /// Loaded in Open. It supplies the lbt header size, the live and deleted counts, the xor mask
      /// and the decoding options.
      /// </summary>
      OmLibHeader m_libHdr;
      /// <summary>
      /// Absolute lbt position where the next record's length prefix begins. It is computed before
      /// the current record's body is read.
      /// </summary>
      long m_nextPosition;
      /// <summary>
      /// Zero-based slot index that counts deleted slots too. It selects the data block in lbd and
      /// keys the catalog.
      /// </summary>
      int m_entryNum;

      // From IDataLibFileReader interface
      public static bool isValidLib(string filename)
      {
         // The given extension is ignored, so "lib", "lib.lbd" and "lib.lbt" all resolve to the
         // same pair.
         string lbtName = Path.ChangeExtension(filename, "lbt");
         string lbdName = Path.ChangeExtension(filename, "lbd");

         return File.Exists(lbtName) && File.Exists(lbdName);
      }

      // From IDataGroupFileReader interface
      Dictionary<int, string> IDataGroupFileReader.GetGroupCatalog(string fileName)
      {
         // Stays empty when the pair is missing or Open returns false.
         Dictionary<int, string> catalog = new Dictionary<int, string>();

         if (isValidLib(fileName))
         {
            IRSpectra s = null;
            LbScanner omreader = new LbScanner();
            if (omreader.Open(fileName))
            {
               try
               {
                  s = omreader.GetFirstEntry();
                  // Deleted slots are skipped, so keys can have gaps; with slot 1 deleted, the
                  // keys are 0 and 2.
                  while (s != null)
                  {
                     // keyed by the entry number that makeObj(fileName, index) takes
                     catalog[omreader.m_entryNum] = s.Title;
                     s = omreader.GetNextEntry();
                  }
               }
               finally
               {
                  // Runs even if decoding a spectrum throws, so both streams are released.
                  omreader.Close();
               }
            }
         }

         return catalog;
      }

      // From IDataFileIOCommon interface
      Type IDataFileIOCommon.DataContainerType
      {
         get { return typeof(IRSpectra); }
      }

      // From IDataFileIOCommon interface
      IList IDataFileIOCommon.Extensions
      {
         // Reuses the required list, so both lbd and lbt are reported.
         get { return ((IDataLibFileReader)this).RequiredExtensions; }
      }

      // From IDataFileIOCommon interface
      string IDataFileIOCommon.FormatName
      {
         get { return "OMNIC Spectra library file"; }
      }

      // From IDataFileIOCommon interface
      StorageType IDataFileIOCommon.ContainerStructure
      {
         get { return StorageType.MULTIPLESPECTRALOCATIONS; }
      }

      public void Close()
      {
         if (m_fsTxData != null)
            m_fsTxData.Close();

         if (m_fsDtData != null)
            m_fsDtData.Close();
      }

      public bool Open(string filename)
      {
         return Open(filename, 0xA4004);
      }

      public bool Open(string filename, int optionFlags)
      {
         string lbtName = Path.ChangeExtension(filename, "lbt");
         string lbdName = Path.ChangeExtension(filename, "lbd");

         // A missing file gives false. Failures while reading the header throw instead.
         if (!File.Exists(lbtName) || !File.Exists(lbdName))
            return false;

         // Both streams stay open after success and are read by the entry methods until Close.
         m_fsDtData = new FileStream(lbdName, FileMode.Open, FileAccess.Read);
         m_fsTxData = new FileStream(lbtName, FileMode.Open, FileAccess.Read);

         try
         {
            // Order matters: the lbd header is read first, then the lbt header, then version info
            // from the lbt name, and finally the load options are applied.
            m_libHdr = new OmLibHeader();
            m_libHdr.LoadFromStream(m_fsDtData);
            m_libHdr.LoadFromStream2(m_fsTxData);
            m_libHdr.ExtractVerInfo(lbtName);
            m_libHdr.SetLoadOptions(optionFlags);
         }
         catch
         {
            // Both streams are already assigned at this point, so both are closed before the
            // original exception propagates.
            Close();
            throw;
         }

         return true;
      }

      public IRSpectra GetFirstEntry()
      {
         // Rewinds to slot 0, with the lbt stream placed just past its header.
         m_entryNum = 0;
         m_fsDtData.Position = 0;
         m_fsTxData.Position = m_libHdr.m_headerTXsize;
         // Reading the prefix advances the stream to the record body and records where the
         // following record starts.
         m_nextPosition = NextTxEntryPos();

         // An empty library returns null only after the prefix has been read.
         if (m_libHdr.m_numSpectra <= 0)
            return null;


         // genFromStream reads this slot's data from lbd. When the header reports deleted spectra,
         // it also sets m_isDeleted from a tombstone byte.
         OmLibEntry omle = m_libHdr.GetLibEntry(m_fsTxData);
         IRSpectra s = LbSpectra.genFromStream(m_libHdr, omle, m_entryNum, m_fsDtData);

         // The slot limit is live plus deleted; for example, 3 live and 1 deleted give slots 0 to
         // 3.
         while (s != null && omle.m_isDeleted) // skip over deleted records
         {
            if (m_nextPosition > m_fsTxData.Length)
               return null;  // end of file
            if (++m_entryNum >= m_libHdr.m_numSpectra + m_libHdr.m_numDeletedSpectra)
               return null;  // end of array

            m_fsTxData.Position = m_nextPosition;
            m_nextPosition = NextTxEntryPos();
            omle = m_libHdr.GetLibEntry(m_fsTxData);
            s = LbSpectra.genFromStream(m_libHdr, omle, m_entryNum, m_fsDtData);
         }
         if (omle.m_isDeleted) // don't return the record if no more records left
            return null;
         return s;
      }

      public IRSpectra GetNextEntry()
      {
         if (m_nextPosition > m_fsTxData.Length)
            return null;  // end of file
         // The increment comes before the check, so once the end is reached m_entryNum stays past
         // it and later calls keep returning null.
         if (++m_entryNum >= m_libHdr.m_numSpectra + m_libHdr.m_numDeletedSpectra)
            return null;  // end of array

         // Seek to the saved record start, then read its prefix to find the record after it before
         // this body is read.
         m_fsTxData.Position = m_nextPosition;
         m_nextPosition = NextTxEntryPos();
         OmLibEntry omle = m_libHdr.GetLibEntry(m_fsTxData);
         IRSpectra s = LbSpectra.genFromStream(m_libHdr, omle, m_entryNum, m_fsDtData);

         // Deleted slots are skipped exactly as in GetFirstEntry.
         while (s != null && omle.m_isDeleted) // skip over deleted records
         {
            if (m_nextPosition > m_fsTxData.Length)
               return null;  // end of file
            if (++m_entryNum >= m_libHdr.m_numSpectra + m_libHdr.m_numDeletedSpectra)
               return null;  // end of array

            m_fsTxData.Position = m_nextPosition;
            m_nextPosition = NextTxEntryPos();
            omle = m_libHdr.GetLibEntry(m_fsTxData);
            s = LbSpectra.genFromStream(m_libHdr, omle, m_entryNum, m_fsDtData);
         }
         if (omle.m_isDeleted) // don't return the record if no more records left
            return null;
         return s;
      }

      // Reads the entry according to any filter on the list
      public IRSpectra GetEntryAt(int idx)
      {
         // idx is a raw slot index that includes deleted slots, and m_isDeleted is not checked
         // here.
         int arraySize = m_libHdr.m_numSpectra + m_libHdr.m_numDeletedSpectra;
         if (idx < 0 || idx >= arraySize)
         {
            throw new System.ArgumentOutOfRangeException("index");
         }
         // Rewinds to slot 0 and hops forward idx times. With idx 2, two prefix reads and jumps
         // land on the prefix of slot 2.
         m_entryNum = 0;
         m_fsDtData.Position = 0;
         m_fsTxData.Position = m_libHdr.m_headerTXsize;
         while (m_entryNum < idx)
         {
            m_fsTxData.Position = NextTxEntryPos();
            m_entryNum++;
         }

         // The hops leave the stream on the target slot's prefix, so its two bytes are stepped
         // over without being decoded.
         m_fsTxData.Position += 2;
         OmLibEntry omle = m_libHdr.GetLibEntry(m_fsTxData);
         IRSpectra s = LbSpectra.genFromStream(m_libHdr, omle, m_entryNum, m_fsDtData);

         return s;
      }

      long NextTxEntryPos()
      {
         // Both bytes are unmasked with the header's xor value. The first is the low byte of the
         // length and the second is the high byte.
         Byte control = (Byte)(m_fsTxData.ReadByte() ^ m_libHdr.m_xorValue);
         Byte length = (Byte)(m_fsTxData.ReadByte() ^ m_libHdr.m_xorValue);

         // After the two reads, Position is the start of the record body. For example, unmasked
         // bytes 0x10 and 0x02 give 16 + 512 = 528, so the next prefix is 528 bytes further on.
         return m_fsTxData.Position + (control + 256 * length);
      }

      /// <summary>
      /// The explicit interface members forward to the public methods, so both paths share one
      /// instance state.
      /// </summary>
      void IDataLibFileReader.Close()
      {
         Close();
      }

      object IDataLibFileReader.GetFirstEntry()
      {
         return GetFirstEntry();
      }

      object IDataLibFileReader.GetNextEntry()
      {
         return GetNextEntry();
      }

      bool IDataLibFileReader.Open(string filename)
      {
         return Open(filename);
      }

      bool IDataLibFileReader.Open(string filename, int options)
      {
         return Open(filename, options);
      }

      int DataFileInterfaces.IDataLibFileReader.EntryCount(string filename)
      {
         // Reads only the header through LbReader, without opening this scanner. It counts live
         // spectra, excludes deleted slots, and returns 0 when no header is obtained.
         OmLibHeader omlh = LbReader.getLbHeader(filename);
         if (omlh != null)
            return omlh.m_numSpectra;
         return 0;
      }

      // From IDataLibFileReader interface
      IList IDataLibFileReader.RequiredExtensions
      {
         // Both files are needed to read the library.
         get { return new String[] { ".lbd", ".lbt" }; }
      }

      // From IDataLibFileReader interface
      IList IDataLibFileReader.OptionalExtensions
      {
         // Returns null, not an empty list, when there are no optional extensions.
         get { return null; }
      }

      // From IDataLibFileReader interface
      IList IDataLibFileReader.AliasExtensions
      {
         // The lbt file alone identifies the library.
         get { return new String[] { ".lbt" }; }
      }


      // From IDataGroupFileReader interface
      bool IDataGroupFileReader.isValid(string file)
      {
         return isValidLib(file);
      }


      // From IDataGroupFileReader interface
      object IDataGroupFileReader.makeObj(string fileName, int index)
      {
         return LbReader.makeObj(fileName, index);
      }

      // From IDataGroupFileReader interface
      object IDataGroupFileReader.makeObj(int index, string fileName)
      {
         // Both argument orders end in the same LbReader call.
         return LbReader.makeObj(fileName, index);
      }

      // From IDataGroupFileReader interface
      List<object> IDataGroupFileReader.makeObj(string fileName)
      {
         // Loads every non-deleted entry into memory in file order. The list is empty when the
         // pair is missing or Open fails.
         List<object> objs = new List<object>();
         if (isValidLib(fileName))
         {
            object s = null;
            LbScanner omreader = new LbScanner();
            if (omreader.Open(fileName))
            {
               try
               {
                  s = omreader.GetFirstEntry();
                  while (s != null)
                  {
                     objs.Add(s);
                     s = omreader.GetNextEntry();
                  }
               }
               finally
               {
                  omreader.Close();
               }
            }
         }

         return objs;

      }

      // From IDataGroupFileReader interface
      List<KeyValuePair<string, string>> IDataGroupFileReader.GetInfo(string filename)
      {
         // Returns null, not an empty list, when LbReader yields no header.
         OmLibHeader omlh = LbReader.getLbHeader(filename);
         if (omlh == null)
            return null;

         List<KeyValuePair<string, string>> lKVP = new List<KeyValuePair<string, string>>();
         // Text fields are trimmed and numbers use ToString. "count" excludes deleted slots.
         addSPair(lKVP, "title", omlh.m_title.Trim());
         addSPair(lKVP, "company", omlh.m_company.Trim());
         addSPair(lKVP, "copyright", omlh.m_copyright.Trim());
         addSPair(lKVP, "comments", omlh.m_comments.Trim());
         addSPair(lKVP, "count", omlh.m_numSpectra.ToString());
         addSPair(lKVP, "data resolution", omlh.m_dataResolution.ToString());
         addSPair(lKVP, "data spacing", omlh.m_dataSpacing.ToString());
         addSPair(lKVP, "data format", omlh.m_dataFormat.ToString());
         addSPair(lKVP, "library type", omlh.m_libType.ToString());
         addSPair(lKVP, "range-start", omlh.m_rangeStart.ToString());
         addSPair(lKVP, "range-end", omlh.m_rangeEnd.ToString());
         addSPair(lKVP, "version", omlh.m_version.ToString());
         // Written as a literal, so the value is lowercase, unlike bool.ToString, which gives
         // "True".
         addSPair(lKVP, "user created", omlh.m_isUserType? "true" : "false");

         return lKVP;
      }

      // Utility method
      internal static void addSPair(List<KeyValuePair<string, string>> l, string s1, string s2)
      {
         // Pairs are appended in call order, so GetInfo always returns its keys in a fixed
         // sequence.
         l.Add(new KeyValuePair<string, string>(s1, s2));
      }
      

   } // end class - LbScanner

} // end namespace DataFileIO
