using System.IO;
using System;
using System.Collections.Generic;
using DataContainers;
using NorleriaUtilities;
using OmnicSpecifics;
using DataVectorInterfaces;
using DataVectorResources;

namespace DataFileIO
{
   /// <summary>
   /// IRSpectra for Thermo Galactic Library (Omnic Spectra Library)
   /// Gets populated from the LbReader/LbScanner.
   /// </summary>
   internal class LbSpectra : IRSpectra
   {
      /// <summary>
      /// This always returns a new instance or throws, and it never returns null.
      /// </summary>
      public static IRSpectra genFromStream(OmLibHeader omlh, OmLibEntry omle, int idx, System.IO.Stream sData)
      {
         LbSpectra s = new LbSpectra();
         s.Load(omlh, omle, idx, sData);
         return s;
      }

      private void Load(OmLibHeader omlh, OmLibEntry omle, int idx, System.IO.Stream sData)
      {
         IVectorAxis axis = null;
         IVectorAxis ordinate = null;
         int dataSize = 0;
         long dataLength = 0;

         // Old-style libraries accept only 1, 2 or 4 bytes per point, and any other resolution is
         // rejected before reading.
         if (omlh.m_oldStyleFormat)
         {
            switch (omlh.m_dataResolution)
            {
               case 1:
                  dataLength = omlh.m_numPoints;
                  break;
               case 2:
                  dataLength = (long)omlh.m_numPoints * 2;
                  break;
               case 4:
                  dataLength = (long)omlh.m_numPoints * 4;
                  break;
               default:
                  throw new ArgumentOutOfRangeException("data-resolution");
            }
         }
         else
         {
            dataLength = (long)omlh.m_numPoints * omlh.m_dataResolution;  // changes were made by Omnic software at release 1.18.7
         }

         // idx counts deleted slots, so records are addressed by physical position: headersize
         // 512, recordSize 2048 and idx 3 give 512 + 6144 = 6656. The long cast keeps the product
         // from overflowing int.
         long pos = omlh.m_headersize + (long)omlh.m_recordSize * idx;

         // A dataLength below m_numPoints means a resolution of zero or less. The int.MaxValue
         // limit keeps the buffer within an array length, and the last test requires the whole
         // record to lie inside the stream.
         if (omlh.m_numPoints < 0 || dataLength < omlh.m_numPoints || dataLength > int.MaxValue
             || pos < 0 || dataLength > sData.Length - pos)
            throw new ArgumentOutOfRangeException("num-points");

         dataSize = (int)dataLength;
         sData.Position = pos;
         byte[] buffer = new byte[dataSize];
         sData.ReadExactly(buffer, 0, dataSize);

         MemoryStream m = new MemoryStream(buffer);

         float scale = 1f;
         float offset = 0f;

         // Older old-style files store unsigned integers scaled to 0..1. For 2 bytes per point
         // numLevels is 65536 and scale is 1/65535, so a raw 65535 becomes 1.0 plus the 0.001
         // offset. In every other case scale stays 1 and offset 0, and raw values pass through
         // unchanged.
         if (omlh.m_oldStyleFormat && omlh.m_decVersion < 4.0D)
         {
            double numLevels = Math.Pow(2.0, 8 * omlh.m_dataResolution);
            scale = (float)(1 / (numLevels - 1)); // perform calculation with doubles, and convert to float
            offset = 0.001f;
         }

         m.Position = 0;
         BinaryReader reader = new BinaryReader(m);

         // convert everything to a vector of doubles
         // conversion factor taken from 20kg-phos.spg 20%patsy.spg, 40%kaolin.spg and 60%orthorhombicsulf.spg with 40 bit depth
         // conversion factor taken from 060-954 - PYRITE.SPA, 060-1457 - QUARTZ - LARGE GRAIN.SPA with 16 bit depth
         double[] data = new double[omlh.m_numPoints];
         // Each case reads exactly m_numPoints values of the stated width, which matches
         // dataLength above, so the buffer is consumed exactly.
         if (!omlh.m_oldStyleFormat)
         {
            switch (omlh.m_dataResolution)
            {
               case 1:
                  for (long i = 0; i < omlh.m_numPoints; ++i)
                     data[i] = reader.ReadByte() * scale + offset;
                  break;
               case 2:
                  for (long i = 0; i < omlh.m_numPoints; ++i)
                     data[i] = reader.ReadUInt16() * scale + offset;
                  break;
               case 4:
                  for (long i = 0; i < omlh.m_numPoints; ++i)
                     data[i] = reader.ReadSingle() * scale + offset;
                  break;
               case 8:
                  for (long i = 0; i < omlh.m_numPoints; ++i)
                     data[i] = reader.ReadDouble() * scale + offset;
                  break;
            }
         }
         else
         {
            // There is no 8-byte case here, because the old-style resolution is already limited to
            // 1, 2 or 4 above.
            switch (omlh.m_dataResolution)
            {
               case 1:
                  for (long i = 0; i < omlh.m_numPoints; ++i)
                     data[i] = reader.ReadByte() * scale + offset;
                  break;

               case 2:
                  for (long i = 0; i < omlh.m_numPoints; ++i)
                     data[i] = reader.ReadUInt16() * scale + offset;

                  break;

               case 4:
                  for (long i = 0; i < omlh.m_numPoints; ++i)
                     data[i] = reader.ReadSingle() * scale + offset;
                  break;
            }
         }

         // This closes only the MemoryStream over the buffer, and sData stays open for the
         // scanner.
         reader.Close();

         // convert to percentage? take this from dataformat
         switch (omlh.m_dataFormat)
         {
            // This scales by 100 over the full-scale count of the stored width, on top of any
            // scaling above. With 1 byte per point the factor is 100/255, so a value of 255
            // becomes 100.
            case OmLibHeader.NICPRM_PERCENTTRAN_AXIS: // single beam, convert to percentage
               double numLevels = Math.Pow(2.0, 8 * omlh.m_dataResolution);
               scale = (float)(100.0 / (numLevels - 1));
               for (long i = 0; i < omlh.m_numPoints; ++i)
                  data[i] *= scale;
               break;
            case OmLibHeader.NICPRM_ABSORBANCE_AXIS: // transmittance

               break;
         }

         // Library type 1 keeps the title in the second text field, and every other type keeps it
         // in the first.
         if (omlh.m_libType == 1)
         {
            this.Title = (string)omle.m_fieldText[1];
         }
         else
         {
            this.Title = (string)omle.m_fieldText[0];
         }

         ((IDataVector)this).GetAxisByIndex(0, ref axis);
         ((IDataVector)this).GetAxisByIndex(1, ref ordinate);
         // The ordinate carries explicit values, while the abscissa is implicit and spans
         // m_rangeStart to m_rangeEnd over the same number of points.
         ordinate.ImplicitData = false;
         ordinate.First = 0.0;
         ordinate.Last = 1.0;
         ordinate.AxisUnit = omlh.m_dataFormat;
         // abscissa
         axis.First = omlh.m_rangeStart;  // wavenumbers
         axis.Last = omlh.m_rangeEnd;
         axis.AxisUnit = omlh.m_dataType; // WAVENUMBERS_CM

         axis.AxisUnitTextLong = DataVectorStrings.GetLongAxisTitle((AxisTypes)axis.AxisUnit);
         ordinate.AxisUnitTextLong = DataVectorStrings.GetLongAxisTitle((AxisTypes)ordinate.AxisUnit);
         axis.ImplicitData = true;
         ordinate.SetData(data);
         // This must follow SetData, since the point count comes from the ordinate data.
         axis.NumElements = ordinate.NumElements;


         // With no deleted spectra the flag stays as GetLibEntry set it. The tombstone is a
         // nonzero byte at a fixed offset past the point data in the same record, and reading it
         // moves sData, which the next Load repositions.
         if (omlh.m_numDeletedSpectra > 0)  // only do if there may be hidden tombstone data
         {
            sData.Position = pos + dataSize + OmLibHeader.AP36_DELETED_OFFSET;  // skip over 4 padding bytes at end measurement parameters
            omle.m_isDeleted = (sData.ReadByte() != 0);    // tombstone always 4 bytes in size
         }

         // start generating export data structure
         SpectralInfo specInfo = null;
         // Abridged mode skips the spectral info and library comments, and stores the slot index
         // as the file name instead.
         if (!omlh.m_modeAbridged)
         {
            specInfo = new SpectralInfo();
            specInfo.DataType = 0x03;
            specInfo.SampleSpacing = (float)omlh.m_dataSpacing;
            specInfo.NumScans = 1;
            specInfo.NumScanPoints = (uint)omlh.m_numPoints;

            // attempt to guess at a laser frequency from .. the spacing of the data
            double laserFrequency = omlh.m_dataSpacing;
            // The spacing is doubled until it reaches at least 10000: a spacing of 0.9645 gives
            // 0.9645 × 2^14 ≈ 15802.4. A spacing of zero or less, or NaN, skips the loop, which
            // could never end at zero.
            while (laserFrequency > 0 && laserFrequency < 10000.0)
            {
               laserFrequency *= 2;
            }
            specInfo.LaserFrequency = (float)laserFrequency;


            // Try to add header information
            ParamObjects.Add(new DataContainers.InternalInfo(omlh.m_isUserType));

            // Old code.. appends additional data
            System.Text.StringBuilder libaryComments = new System.Text.StringBuilder();
            libaryComments.Append("Extracted from library: ");

            string loc = omlh.m_title.Trim();
            if (loc.Length > 0)
               libaryComments.AppendLine(loc);
            else
               libaryComments.AppendLine("(unnamed library)");

            libaryComments.Append("Created by: ");
            loc = omlh.m_company.Trim();
            if (loc.Length > 0)
               libaryComments.AppendLine(loc);
            loc = omlh.m_copyright.Trim();
            if (loc.Length > 0)
               libaryComments.AppendLine(", " + loc);

            ParamObjects.Add(new DataContainers.Comments(libaryComments.ToString()));
         }
         else
         {
            this.FileName = idx.ToString();
         }

         DataContainers.StringTable stringTable = new DataContainers.StringTable();
         this.ParamObjects.Add(stringTable);

         // m_fieldText is indexed by the same positions as m_TXfieldList, so the two must stay
         // aligned.
         int fieldsUsed = omlh.m_TXfieldList.Count;
      
         for(int l = 0; l < fieldsUsed; l++)
         {
            OmLibFieldInfo thisField = omlh.m_TXfieldList[l];

            // Internal fields are left out of the string table but still keep their index, so the
            // table keys can skip numbers.
            if (thisField.isInternalField)
               continue;

            string fieldText = omle.m_fieldText[l].ToString();

            // This is a substring match, so any field whose name contains this text is decoded. In
            // abridged mode a SpectralInfo is created here to hold the decoded values. In full
            // mode the decoded values overwrite the spacing, point count, scan count and laser
            // frequency set above.
            if (thisField.Name.Contains("Header differences"))
            {
               if (specInfo == null)
               {
                  specInfo = new SpectralInfo();
               }

               BenchInfo bInfo = decodeDifferenceHeader(fieldText, specInfo);
               if (bInfo != null)
               {
                  this.ParamObjects.Add(bInfo);
               }
            }

            // The field index in the key keeps entries distinct when two fields share a name, as
            // in "customfld/[2]Source".
            stringTable.Table.Add(
               String.Format("customfld/[{0}]{1}", l, thisField.Name), fieldText);
         }

         // This is added after the field loop so that it includes anything decoded from the header
         // differences.
         if (specInfo != null)
         {
            ParamObjects.Add(specInfo);
         }
      }

      ///////////////////////////////////////// 
      // private methods
      ///////////////////////////////////////// 

      /// <summary>
      /// Gets a number string from the tokenized file/string.   For example if passed the string
      /// "2456 3000" will return the string "2456" and leave the string reader precisely at the
      /// space character.
      /// </summary>
      /// <param name="stream"> well,tokenised string... </param>
      /// <param name="AllowFloats"> should the returned string contain a decimal point, just once.
      /// trim the string yourself if you only want the mantissa.
      /// </param>
      /// <returns></returns>
      private static string getNumericString(System.IO.StringReader stream, bool AllowFloats)
      {
         System.Text.StringBuilder newString = new System.Text.StringBuilder();
         char currChar;
         bool IsNumDig;

         // first move past all existing non-numeric text up until the _start_ of a number,
         // or it's the end of the stream, which is why the exit condition is tested twice.
         do
         {
            // Read returns -1 at the end of the text, which casts to 0xFFFF, so that value ends
            // the scan.
            currChar = (char)stream.Read();

            // Commas count as decimal points, so "3,5" read with floats allowed gives "3.5".
            // Without floats the comma ends the number, so "1,024" yields "1" and the next call
            // yields "024".
            if(currChar == ',')
               currChar = '.';

            // Only digits, and a '.' when floats are allowed, start a number. A minus sign is
            // skipped, so "-5" yields "5".
            IsNumDig = isNumber(currChar, AllowFloats);
         } while (!IsNumDig && currChar != 0xFFFF);

         // just add numeric characters, but not a second occurance of a decimal point, to keep
         // all the doubles and floats distinct for the next stage of parsing.
         // if the first code entered this next loop, then currChar still holds the first valid
         // character in the sequence
         if(IsNumDig)
         {
            do
            {
               newString.Append(currChar);
               // After one decimal point, a second one ends the number: "1.2.3" yields "1.2" and
               // the next call "3".
               if(currChar == '.')
                  AllowFloats = false;

               // The character that ends the number is consumed and is not left in the reader.
               currChar = (char)stream.Read();

               if(currChar == ',')
                  currChar = '.';

               IsNumDig = isNumber(currChar, AllowFloats);
            } while(IsNumDig);
         }
         // Precaution against failure - always return a vaguely valid string
         if(newString.Length == 0)
            newString.Append('0');

         return newString.ToString();

      }

      private static bool isNumber(char thisChar, bool AllowFloats)
      {
         return Char.IsDigit(thisChar) || (AllowFloats && (thisChar == '.'));
      }


      /// <summary>
      /// This method decodes the header difference information that can contain additional measurement
      /// system information.   The additional information gathered here is packed into the .JDX header
      /// extension records called .INSTRUMENTPARAMETERS and .USERPARAMETERS, which are hacked
      /// Thermo Omnic Header extensions to the JDX format.  These .XXXXPARAMETERS records will probably
      /// be overwritten or ignored by other application software, but use the same table driven export function
      /// for all inputs.
      /// 
      /// Note that the content of this information varies with the firmware version of the instrument it
      /// was written at, and the software version used to write the .LB files and their corresponding
      /// entries into the .LBT/.LBD file pair.   Preliminary analysis suggests the header schema can
      /// vary with both Omnic Version and Thermo-Nicolet Nexus spectrometer firmware revision.   (in any
      /// case it is not supported by Thermo any longer.
      /// 
      /// NOTES:
      /// proper numeric string processing carried over about 3 hours research at 3 continents to work out
      ///    might (not definitively) save some trouble for whoever attempts to revise this code
      /// 
      /// Testing (against one set of samples) ignoring bits that aren't understood will create
      /// valid IR structures (enough to pass the bar of at least producing something looks like
      /// a spectrum containing features that look like the source sample).   Decoding incorrectly
      /// by reading a single number incorrectly will break everything, as there is no sync character
      /// sequence to help re-sync to the next parameter.
      /// 
      /// </summary>
      /// <param name="DiffHeader"></param>
      /// <param name="si"></param>
      /// <returns></returns>
      private BenchInfo decodeDifferenceHeader(string DiffHeader, SpectralInfo si)
      {
         // -- return nothing if we don't have enough
         BenchInfo bi = null;
        
         // A null header yields null and leaves si untouched, so the caller adds no bench info.
         if(DiffHeader != null)
         {
            // - set to .NET default
            bi = new BenchInfo();

            // - trim and parse it
            DiffHeader = DiffHeader.Trim();

            System.IO.StringReader omf = new System.IO.StringReader(DiffHeader);

            // - now start parsing .. not casting until we figure out the format here...
            // Expected values:
            // unknown 1024?   1024
            // Bench ID.. (maples NicPlan header was confused with this value) SOURCE!            
            // Detector ID                                              DETECTOR
            // sample id/type                                           AUTOSAMPLER
            // Beamsplitter ID - just neat to know this :)              BEAMSPLITTER
            // int (for amplifier gain / aperture setting)              
            // float08 (for aperture measurement? 3 is about right      FIXED APERTURE, MIN-X RESOLUTION?
            // key header data collection number? eg 32 lasers          NUMBER OF LASERS
            // velocity setting                                         SET VELOCITY
            //                      hires/second communications?         SECONDARY COMMUNICATIONS DEVICE
            // ditherstart angle??                                      DITHER START ANGLE?
            // float04                                                  ZFF?                                         
            // timing register???                                       TIMING REGISTER?
            // sample delay          -   written between Digitizer Sample Rate and grain/pause values.
            //                                    no mnemonic known
            //                                    this data maybe used to time some external event, such as
            //                                    triggering of fluorescence or the opening of an external shutter

            //                                    string 5-6-7 xx yyyyyy // grain something / data collection pause something..;
            //                           digital -65536 legs??             

            string numString = getNumericString(omf, false);
            // Fields are read strictly in this order, and separators are never checked, so adding
            // or dropping one read shifts every later value. Missing trailing numbers parse as 0.
            // A number beyond the UInt32 range throws OverflowException, which propagates out of
            // Load.
            bi.BenchID = Convert.ToUInt32(numString);

            numString = getNumericString(omf, false);
            bi.DetectorID = Convert.ToUInt32(numString); 

            numString = getNumericString(omf, false);
            bi.BeamsplitterID = translateBeamSplitterID(Convert.ToUInt32(numString));

            numString = getNumericString(omf, true);
            // Floats are parsed with the invariant culture because commas were already turned into
            // points.
            si.SampleSpacing = Convert.ToSingle(numString, System.Globalization.CultureInfo.InvariantCulture);

            numString = getNumericString(omf, false);
            bi.DigitizerBits = Convert.ToUInt32(numString);

            numString = getNumericString(omf, true);
            bi.HighPassFilter = Convert.ToSingle(numString, System.Globalization.CultureInfo.InvariantCulture);

            numString = getNumericString(omf, true);
            bi.LowPassFilter = Convert.ToSingle(numString, System.Globalization.CultureInfo.InvariantCulture);

            numString = getNumericString(omf, true);
            bi.Gain = Convert.ToSingle(numString, System.Globalization.CultureInfo.InvariantCulture);
            
            numString = getNumericString(omf, false);
            si.NumScanPoints = Convert.ToUInt32(numString);

            numString = getNumericString(omf, false);
            si.FinalPeakPos = Convert.ToUInt32(numString);

            numString = getNumericString(omf, false);
            si.NumScans = Convert.ToUInt32(numString);

            numString = getNumericString(omf, true);
            bi.Velocity = Convert.ToSingle(numString, System.Globalization.CultureInfo.InvariantCulture);

            numString = getNumericString(omf, true);
            si.Aperture = Convert.ToSingle(numString, System.Globalization.CultureInfo.InvariantCulture);

            numString = getNumericString(omf, true);
            si.LaserFrequency = Convert.ToSingle(numString, System.Globalization.CultureInfo.InvariantCulture);

            numString = getNumericString(omf, false);
            si.NumTransformPoints = Convert.ToUInt32(numString);

            numString = getNumericString(omf, false);
            si.NumBackgroundScans = Convert.ToUInt32(numString);

            numString = getNumericString(omf, true);
            si.BackgroundGain = Convert.ToSingle(numString, System.Globalization.CultureInfo.InvariantCulture);
            
            numString = getNumericString(omf, false);
            si.ApodizationID = Convert.ToUInt32(numString);
            numString = getNumericString(omf, false);
            si.Duration = Convert.ToUInt32(numString);
            numString = getNumericString(omf, false);
            bi.AccessoryID = Convert.ToUInt32(numString);
            numString = getNumericString(omf, false);
            si.PhaseCorrectID = Convert.ToUInt32(numString);

            numString = getNumericString(omf, true);
            si.RamanLaserFrequency = Convert.ToSingle(numString, System.Globalization.CultureInfo.InvariantCulture);

            numString = getNumericString(omf, false);
            bi.SourceID = Convert.ToUInt32(numString);
            numString = getNumericString(omf, false);
            si.NumPostPeakPoints = Convert.ToUInt32(numString);
            
         }
         else
         {
            si = null;
         }

         return bi;
      }

      /// <summary>
      /// The map is built on first use and kept for the life of the process.
      /// </summary>
      private static Dictionary<LibBeamsplitterTypes, BeamsplitterTypes> MapLibBsToStandardBs;

      /// <summary>
      /// These are the numbers as stored in the library, and the gaps are values with no mapping
      /// here.
      /// </summary>
      private enum LibBeamsplitterTypes
      {
         BS_GE_KBR = 0, BS_SI_QUARTZ = 1, BS_SI_CAF2 = 2, BS_QUARTZ = 4,
         BS_ZNSE = 5, BS_GE_CSI = 7, BS_BAF2 = 8, BS_SI = 10,
         BS_MYLAR_3 = 20, BS_MYLAR_625 = 21, BS_MYLAR_125 = 22, BS_MYLAR_25 = 23,
         BS_MYLAR_100 = 24, BS_MYLAR_50 = 25, BS_XT_KBR = 30
      }

      /// <summary>
      /// This is the target numbering, contiguous from 1: library 20 (Mylar 3) maps to 9.
      /// </summary>
      private enum BeamsplitterTypes
      {
         BS_GE_KBR = 1, BS_SI_QUARTZ = 2, BS_SI_CAF2 = 3, BS_QUARTZ = 4,
         BS_ZNSE = 5, BS_GE_CSI = 6, BS_BAF2 = 7, BS_SI = 8,
         BS_MYLAR_3 = 9, BS_MYLAR_625 = 10, BS_MYLAR_125 = 11, BS_MYLAR_25 = 12,
         BS_MYLAR_100 = 13, BS_MYLAR_50 = 14, BS_XT_KBR = 15
      }

      /// <summary>
      /// Converts Omnic difference header Beamsplitter IDs to values used in the 
      /// IRSpectra BenchInfo.BeamsplitterID definition
      /// </summary>
      /// <param name="LibBsId"></param>
      /// <returns></returns>
      private static uint translateBeamSplitterID(uint LibBsId)
      {
       /*   Cross-checking of JCAMPCONSTANTS               LB library value
            GeKBr = 1,
            SiCaF2 = 2, =Si(iCaF2) = 2                     Si-Quartz      = 1
            CaF2 = 3,                                      NULL           = 3
            Quartz = 4,                                    kCaF2          = 2
            ZnSe = 5, =Zinc Selenide = 5                   Quartz         = 4               

            GECsI = 6,                                     GeKBr          = 0 
            BaF2 = 7, // barium Fluortide                  GeCsI          = 7 
            KRS5 = 8, // thallium bromoiodide              BaF2           = 8 
            MYLAR3 = 9,                                    SPECTRALSYSTEM = 10
            MYLAR625 = 10,                                 Mylar 3        = 20                                             
            MYLAR125 = 11,                                 Mylar 6.25     = 21
            MYLAR25 = 12,                                  Mylar 12.5     = 22
            MYLAR100 = 13, // in Omnic terms, user TF span betw 7&8 1220  Mylar 25.0     = 23
            MYLAR50 = 14, // in omnic 1650 // IR user spans betw 8&9       Mylar 100      = 24 
            XTKBr = 15, // in Omnic 1340 IR user spans betw 7&8            Mylar 50       = 25
                                                                          XT-KBr         = 30
       */

         uint iRetVal = 0;

         if (MapLibBsToStandardBs == null)
         { 
            MapLibBsToStandardBs = new Dictionary<LibBeamsplitterTypes, BeamsplitterTypes>();


            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_GE_KBR]    = BeamsplitterTypes.BS_GE_KBR;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_SI_QUARTZ] = BeamsplitterTypes.BS_SI_QUARTZ; 
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_SI_CAF2]   = BeamsplitterTypes.BS_SI_CAF2;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_QUARTZ]    = BeamsplitterTypes.BS_QUARTZ;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_ZNSE]      = BeamsplitterTypes.BS_ZNSE;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_GE_CSI]    = BeamsplitterTypes.BS_GE_CSI;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_BAF2]      = BeamsplitterTypes.BS_BAF2;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_SI]        = BeamsplitterTypes.BS_SI;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_MYLAR_3]   = BeamsplitterTypes.BS_MYLAR_3;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_MYLAR_625] = BeamsplitterTypes.BS_MYLAR_625;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_MYLAR_125] = BeamsplitterTypes.BS_MYLAR_125;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_MYLAR_25]  = BeamsplitterTypes.BS_MYLAR_25;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_MYLAR_100] = BeamsplitterTypes.BS_MYLAR_100;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_MYLAR_50]  = BeamsplitterTypes.BS_MYLAR_50;
            MapLibBsToStandardBs[LibBeamsplitterTypes.BS_XT_KBR]    = BeamsplitterTypes.BS_XT_KBR;
         }


         // An ID that is not in the map throws KeyNotFoundException, which is logged, and 0 is
         // returned. 0 is not a BeamsplitterTypes value.
         try
         {
            iRetVal = (uint)MapLibBsToStandardBs[(LibBeamsplitterTypes)LibBsId];
         }
         catch
         {
            Logging.LogException();
         }

         return iRetVal;
      }

     

   }
}
