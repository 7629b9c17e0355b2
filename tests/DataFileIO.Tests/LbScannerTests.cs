/*
 * Exercises the library reader through the same interface views and static helpers that a host
 * uses. xUnit builds a new instance for each test, so each test gets its own scanner and a fresh
 * temporary folder, which Dispose deletes. Each test writes a small library with LbLibrary, then
 * reads it back and checks header info, catalog keys, iteration order past deleted records, single
 * reads, axes and the parameter objects. Later tests fix decoding details such as resolutions,
 * old-style scaling, comma decimals and field byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DataContainers;
using DataFileInterfaces;
using DataVectorInterfaces;
using NorleriaDefines;
using OmnicSpecifics;
using Xunit;

namespace DataFileIO.Tests
{
   /// <summary>
   /// What the reader does, through LbScanner and LbReader as a host calls them.
   /// </summary>
   public class LbScannerTests : IDisposable
   {
      /// <summary>
      /// Space-separated numbers from a difference-header field. The reader maps them by position,
      /// for example the first (2) to BenchID, the second (11) to DetectorID, the fourth (2) to
      /// SampleSpacing and the fifth (18) to DigitizerBits.
      /// </summary>
      private const string DiffHeader =
         "2 11 7 2 18 200 11000 1 8192 4096 32 0.6329 100 15798.7 16384 32 1 1 60 0 2 0 3 512";
      private const long DateSeconds = 3900000000L;   // 2209075200 before the Unix epoch

      /// <summary>
      /// Each entry has distinct values so a read can be matched to its record. Benzene is the
      /// entry that WriteSolvents marks deleted.
      /// </summary>
      private static readonly double[] AcetoneData = { 0.25, 0.5, 1.5 };
      private static readonly double[] BenzeneData = { 2.0, 2.5, 3.0 };
      private static readonly double[] ChloroformData = { 0.125, 0.75, 4.0 };

      private readonly string m_folder;
      private readonly LbScanner m_scanner = new LbScanner();

      public LbScannerTests()
      {
         m_folder = Path.Combine(Path.GetTempPath(), "lbtests-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(m_folder);
      }

      public void Dispose()
      {
         Directory.Delete(m_folder, true);
      }

      /// <summary>
      /// Typed views of the same scanner, so calls go through the interfaces as a host's would.
      /// </summary>
      private IDataLibFileReader LibReader
      {
         get { return m_scanner; }
      }

      private IDataGroupFileReader GroupReader
      {
         get { return m_scanner; }
      }

      /// <summary>
      /// Three entries with a date and a "Header differences" field, the middle one deleted.
      /// </summary>
      private string WriteSolvents()
      {
         return new LbLibrary()
            .Field(101, "Compound name").Field(102, "Date").Field(103, "CAS number").Field(104, "Header differences")
            .Entry(false, AcetoneData, "Acetone", DateSeconds.ToString(), "67-64-1", DiffHeader)
            .Entry(true, BenzeneData, "Benzene", DateSeconds.ToString(), "71-43-2", DiffHeader)
            .Entry(false, ChloroformData, "Chloroform", DateSeconds.ToString(), "67-66-3", DiffHeader)
            .Write(m_folder, "solvents");
      }

      private static LbLibrary OneEntry(params double[] data)
      {
         return new LbLibrary().Field(101, "Compound name").Entry(false, data, "Acetone");
      }

      private static IVectorAxis Axis(IRSpectra s, int index)
      {
         IVectorAxis axis = null;
         ((IDataVector)s).GetAxisByIndex(index, ref axis);
         return axis;
      }

      private static double[] YValues(IRSpectra s)
      {
         return Axis(s, 1).GetData();
      }

      /// <summary>
      /// SingleOrDefault gives null when no object of type T is attached, as the abridged test
      /// expects, and throws if there are two.
      /// </summary>
      private static T Param<T>(IRSpectra s)
      {
         return s.ParamObjects.OfType<T>().SingleOrDefault();
      }

      /// <summary>
      /// Subtracts 2209075200 to turn the stored count into Unix seconds, for example 3900000000
      /// into 1690924800, and formats it in the machine's zone, so expectations follow the same
      /// conversion.
      /// </summary>
      private static string LocalTime(long seconds)
      {
         return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds - 2209075200L).ToLocalTime().ToString();
      }

      [Fact]
      public void PluginDescribesTheLibraryFormat()
      {
         IDataFileIOCommon common = m_scanner;

         Assert.True(typeof(LbScanner).IsDefined(typeof(NorleriaPluginAttribute), false));
         Assert.Equal("OMNIC Spectra library file", common.FormatName);
         Assert.Equal(new[] { ".lbd", ".lbt" }, common.Extensions.Cast<string>());
         Assert.Equal(new[] { ".lbd", ".lbt" }, LibReader.RequiredExtensions.Cast<string>());
         Assert.Equal(new[] { ".lbt" }, LibReader.AliasExtensions.Cast<string>());
         Assert.Equal(typeof(IRSpectra), common.DataContainerType);
         Assert.Equal(StorageType.MULTIPLESPECTRALOCATIONS, common.ContainerStructure);
      }

      [Fact]
      public void LibraryIsValidOnlyWithBothFiles()
      {
         string lbt = WriteSolvents();
         Assert.True(GroupReader.isValid(lbt));
         // isValidLib accepts either file's path of the pair.
         Assert.True(LbScanner.isValidLib(Path.ChangeExtension(lbt, "lbd")));

         File.Delete(Path.ChangeExtension(lbt, "lbd"));
         Assert.False(GroupReader.isValid(lbt));
         Assert.False(LbScanner.isValidLib(lbt));

         // Write returns the .lbt path, so this deletes the .lbt and checks that the .lbd alone is
         // not valid either.
         string other = OneEntry(1.0).Write(m_folder, "other");
         File.Delete(other);
         Assert.False(GroupReader.isValid(Path.ChangeExtension(other, "lbd")));
      }

      [Fact]
      public void LibraryInfoComesFromBothHeaders()
      {
         string lbt = WriteSolvents();

         OmLibHeader header = LbReader.getLbHeader(lbt);
         // Of the three written records, one is flagged deleted, leaving two live.
         Assert.Equal(2, header.m_numSpectra);
         Assert.Equal(1, header.m_numDeletedSpectra);
         Assert.Equal(0x5A, header.m_xorValue);

         Dictionary<string, string> info = GroupReader.GetInfo(lbt).ToDictionary(p => p.Key, p => p.Value);
         Assert.Equal("Solvents", info["title"]);
         Assert.Equal("Test Lab", info["company"]);
         Assert.Equal("(c) Test Lab", info["copyright"]);
         Assert.Equal("Reference spectra", info["comments"]);
         Assert.Equal("2", info["count"]);
         Assert.Equal("4", info["data resolution"]);
         // The expected text is formatted with the current culture, as the reader's text is.
         Assert.Equal(1.929.ToString(), info["data spacing"]);
         Assert.Equal("17", info["data format"]);
         Assert.Equal("0", info["library type"]);
         Assert.Equal(4000.0.ToString(), info["range-start"]);
         Assert.Equal(400.0.ToString(), info["range-end"]);
         // The stored version is read with its trailing padding spaces, hence the Trim.
         Assert.Equal("4.1", info["version"].Trim());
         Assert.Equal("true", info["user created"]);
         Assert.Equal(2, LibReader.EntryCount(lbt));

         // A missing .lbt is reported by values rather than exceptions: a null header, null info
         // and a count of 0.
         File.Delete(lbt);
         Assert.Null(LbReader.getLbHeader(lbt));
         Assert.Null(GroupReader.GetInfo(lbt));
         Assert.Equal(0, LibReader.EntryCount(lbt));
      }

      [Fact]
      public void CatalogListsTheLiveTitlesByTheirReadIndex()
      {
         string lbt = WriteSolvents();
         Dictionary<int, string> catalog = GroupReader.GetGroupCatalog(lbt);

         // Keys are record positions, so the deleted Benzene at record 1 leaves a gap. Each key
         // fed back to makeObj reads the same entry.
         Assert.Equal(new Dictionary<int, string> { { 0, "Acetone" }, { 2, "Chloroform" } }, catalog);
         foreach (KeyValuePair<int, string> entry in catalog)
            Assert.Equal(entry.Value, ((IRSpectra)GroupReader.makeObj(lbt, entry.Key)).Title);
      }

      [Fact]
      public void ReadAllGivesEachLiveSpectrumInOrder()
      {
         string lbt = WriteSolvents();

         // Iteration skips the deleted record, so the third call already gives null.
         Assert.True(LibReader.Open(lbt));
         IRSpectra first = (IRSpectra)LibReader.GetFirstEntry();
         IRSpectra second = (IRSpectra)LibReader.GetNextEntry();
         Assert.Null(LibReader.GetNextEntry());
         LibReader.Close();

         Assert.Equal("Acetone", first.Title);
         Assert.Equal(AcetoneData, YValues(first));
         Assert.Equal("Chloroform", second.Title);
         Assert.Equal(ChloroformData, YValues(second));

         List<object> all = GroupReader.makeObj(lbt);
         Assert.Equal(new[] { "Acetone", "Chloroform" }, all.Cast<IRSpectra>().Select(s => s.Title));
         Assert.Equal(ChloroformData, YValues((IRSpectra)all[1]));
      }

      [Fact]
      public void ReadOneTakesTheEntryAtItsIndex()
      {
         string lbt = WriteSolvents();

         Assert.Equal(AcetoneData, YValues(LbReader.makeObj(lbt, 0)));
         Assert.Equal("Chloroform", ((IRSpectra)GroupReader.makeObj(lbt, 2)).Title);
         // Both argument orders of makeObj read the same record.
         Assert.Equal(ChloroformData, YValues((IRSpectra)GroupReader.makeObj(2, lbt)));
         // Index 3 lies past the three written records.
         Assert.Throws<ArgumentOutOfRangeException>(() => GroupReader.makeObj(lbt, 3));
      }

      [Fact]
      public void SpectrumCarriesAxesDataAndParameters()
      {
         IRSpectra s = LbReader.makeObj(WriteSolvents(), 0);

         IVectorAxis x = Axis(s, 0);
         IVectorAxis y = Axis(s, 1);
         // The abscissa comes from RangeStart and RangeEnd with one element per data point and no
         // stored values. The unit titles come from DataType 1 and DataFormat 17.
         Assert.Equal(4000.0, x.First);
         Assert.Equal(400.0, x.Last);
         Assert.Equal(3, x.NumElements);
         Assert.True(x.ImplicitData);
         Assert.Equal("Wavenumbers (cm-1)", x.AxisUnitTextLong);
         Assert.Equal("Absorbance", y.AxisUnitTextLong);
         Assert.Equal(AcetoneData, y.GetData());

         string nl = Environment.NewLine;
         Assert.Equal("Extracted from library: Solvents" + nl + "Created by: Test Lab" + nl + ", (c) Test Lab" + nl,
            Param<Comments>(s).Text);
         Assert.True(Param<InternalInfo>(s).IsUserCreated);

         Dictionary<string, string> table = Param<StringTable>(s).Table;
         // Keys are "customfld/[i]name", with i the field's position. The Date text is turned into
         // local time, while the other texts are kept as written.
         Assert.Equal("Acetone", table["customfld/[0]Compound name"]);
         Assert.Equal(LocalTime(DateSeconds), table["customfld/[1]Date"]);
         Assert.Equal("67-64-1", table["customfld/[2]CAS number"]);
         Assert.Equal(DiffHeader, table["customfld/[3]Header differences"]);

         BenchInfo bench = Param<BenchInfo>(s);
         Assert.Equal(2u, bench.BenchID);
         Assert.Equal(11u, bench.DetectorID);
         Assert.Equal(6u, bench.BeamsplitterID);   // library code 7, GeCsI
         Assert.Equal(18u, bench.DigitizerBits);
         Assert.Equal(11000f, bench.LowPassFilter);
         Assert.Equal(0.6329f, bench.Velocity);
         Assert.Equal(3u, bench.SourceID);

         SpectralInfo spectral = Param<SpectralInfo>(s);
         Assert.Equal(3u, spectral.DataType);
         Assert.Equal(2f, spectral.SampleSpacing);
         Assert.Equal(8192u, spectral.NumScanPoints);
         Assert.Equal(32u, spectral.NumScans);
         Assert.Equal(15798.7f, spectral.LaserFrequency);
         Assert.Equal(512u, spectral.NumPostPeakPoints);
      }

      [Fact]
      public void AbridgedReadLeavesOutInfoAndNamesEntriesByIndex()
      {
         // Same records as the solvents library, but with only one field so that the abridged
         // options can be checked alone.
         string lbt = new LbLibrary().Field(101, "Compound name")
            .Entry(false, AcetoneData, "Acetone")
            .Entry(true, BenzeneData, "Benzene")
            .Entry(false, ChloroformData, "Chloroform")
            .Write(m_folder, "abridged");

         // With these option bits, FileName holds the record position, "0" and "2", skipping the
         // deleted record. SpectralInfo and Comments are not attached.
         Assert.True(LibReader.Open(lbt, 0xA400A));
         IRSpectra first = (IRSpectra)LibReader.GetFirstEntry();
         IRSpectra second = (IRSpectra)LibReader.GetNextEntry();
         LibReader.Close();

         Assert.Equal("0", first.FileName);
         Assert.Equal("2", second.FileName);
         Assert.Equal(ChloroformData, YValues(second));
         Assert.Null(Param<SpectralInfo>(second));
         Assert.Null(Param<Comments>(second));
      }

      [Theory]
      [InlineData(1)]
      [InlineData(2)]
      [InlineData(8)]
      public void DataIsReadAtEachResolution(int resolution)
      {
         // The values 0, 7 and 255 fit in one byte, so every width reads them back exactly. Width
         // 4 is covered by the default library.
         LbLibrary lib = OneEntry(0, 7, 255);
         lib.Resolution = resolution;

         Assert.Equal(new double[] { 0, 7, 255 }, YValues(LbReader.makeObj(lib.Write(m_folder, "res"), 0)));
      }

      [Fact]
      public void OldStyleLibraryIsKnownByTheFullVersionInItsName()
      {
         LbLibrary lib = OneEntry(0, 65535);
         lib.Resolution = 2;
         lib.Version = "3.0";

         // The same bytes are written under three names, and only "sea150" is read the old way,
         // turning raw 0 and 65535 into 0.001 and 1.001.
         double[] old = YValues(LbReader.makeObj(lib.Write(m_folder, "sea150"), 0));
         double[] current = YValues(LbReader.makeObj(lib.Write(m_folder, "sea250"), 0));
         double[] noVersion = YValues(LbReader.makeObj(lib.Write(m_folder, "seawater"), 0));

         Assert.Equal(0.001, old[0], 6);
         Assert.Equal(1.001, old[1], 6);
         Assert.Equal(new double[] { 0, 65535 }, current);
         Assert.Equal(current, noVersion);
      }

      [Fact]
      public void SingleBeamFormatIsTurnedIntoPercent()
      {
         LbLibrary lib = OneEntry(0, 65535);
         lib.Resolution = 2;
         lib.DataFormat = 16;

         IRSpectra s = LbReader.makeObj(lib.Write(m_folder, "percent"), 0);

         // With DataFormat 16 the raw maximum 65535 reads as 100 and the unit title becomes
         // "%Transmittance".
         Assert.Equal(100.0, YValues(s)[1], 3);
         Assert.Equal("%Transmittance", Axis(s, 1).AxisUnitTextLong);
      }

      [Fact]
      public void LibraryTypeOneTakesTheTitleFromTheSecondField()
      {
         // In a type 1 library the first field ("17") is not the title; the second field is.
         LbLibrary lib = new LbLibrary().Field(101, "Number").Field(101, "Compound name")
            .Entry(false, AcetoneData, "17", "Acetone");
         lib.LibType = 1;

         Assert.Equal("Acetone", LbReader.makeObj(lib.Write(m_folder, "type1"), 0).Title);
      }

      [Fact]
      public void TextHeaderCannotBeLoadedBeforeTheDataHeader()
      {
         string lbt = WriteSolvents();

         using (FileStream s = File.OpenRead(lbt))
         {
            // A fresh header has not read the data header, so loading the text header throws.
            Assert.Throws<InvalidOperationException>(() => new OmLibHeader().LoadFromStream2(s));
         }
      }

      [Fact]
      public void HeaderNumberMayUseACommaDecimal()
      {
         LbLibrary lib = OneEntry(1.0);
         // A comma is accepted as the decimal separator, so "4000,5" reads as 4000.5.
         lib.RangeStart = "4000,5";

         Assert.Equal(4000.5, Axis(LbReader.makeObj(lib.Write(m_folder, "comma"), 0), 0).First);
      }

      [Fact]
      public void UnknownBeamsplitterCodeGivesZero()
      {
         LbLibrary lib = new LbLibrary().Field(101, "Compound name").Field(104, "Header differences")
            .Entry(false, AcetoneData, "Acetone", "2 11 3 2");

         // Beamsplitter code 7 maps to 6, while code 3 has no mapping and leaves 0.
         Assert.Equal(0u, Param<BenchInfo>(LbReader.makeObj(lib.Write(m_folder, "bs"), 0)).BeamsplitterID);
      }

      [Fact]
      public void DifferenceHeaderNumberEndsAtASecondDecimalPoint()
      {
         // In "2.5,18" the comma after the decimal point ends the first number, giving
         // SampleSpacing 2.5 and then DigitizerBits 18.
         LbLibrary lib = new LbLibrary().Field(101, "Compound name").Field(104, "Header differences")
            .Entry(false, AcetoneData, "Acetone", "2 11 7 2.5,18");
         IRSpectra s = LbReader.makeObj(lib.Write(m_folder, "dots"), 0);

         Assert.Equal(2.5f, Param<SpectralInfo>(s).SampleSpacing);
         Assert.Equal(18u, Param<BenchInfo>(s).DigitizerBits);
      }

      [Fact]
      public void DataPointerFieldIsReadLowByteFirst()
      {
         // The writer's length byte, 3, is the pointer's low byte; the three characters follow it.
         string lbt = new LbLibrary().Field(101, "Compound name").Field(611, "Pointer")
            .Entry(false, AcetoneData, "Acetone", "\u0001\u0002\u0004").Write(m_folder, "pointer");
         OmLibHeader header = LbReader.getLbHeader(lbt);

         using (FileStream s = File.OpenRead(lbt))
         {
            // Starts the entry read just past the two-byte length prefix of the first entry, which
            // follows the text header.
            s.Position = header.m_headerTXsize + 2;
            // The bytes 03, 01, 02 and 04, taken low byte first, form 0x04020103, which is shown
            // in hex as "4020103".
            Assert.Equal("4020103", header.GetLibEntry(s).m_fieldText[1]);
         }
      }

      [Fact]
      public void DifferenceHeaderLibraryExpandsEachTimeInTheDateField()
      {
         LbLibrary lib = new LbLibrary().Field(101, "Compound name").Field(102, "Date")
            .Entry(false, AcetoneData, "Acetone", DateSeconds + "\t" + (DateSeconds + 3600));
         // FieldFlag 1000 marks the extra stored field. The Date text then holds tab-separated
         // times, each expanded and joined with "; ".
         lib.FieldFlag = 1000;

         IRSpectra s = LbReader.makeObj(lib.Write(m_folder, "diff"), 0);

         Assert.Equal(LocalTime(DateSeconds) + "; " + LocalTime(DateSeconds + 3600),
            Param<StringTable>(s).Table["customfld/[1]Date"]);
      }
   }
}
