namespace DataContainers
{
   /// <summary>
   /// The spectrometer bench that a spectrum was measured on.
   /// </summary>
   public class BenchInfo
   {
      public uint BenchID { get; set; }
      public uint DetectorID { get; set; }
      public uint BeamsplitterID { get; set; }
      public uint DigitizerBits { get; set; }
      public uint AccessoryID { get; set; }
      public uint SourceID { get; set; }

      public float HighPassFilter { get; set; }
      public float LowPassFilter { get; set; }
      public float Gain { get; set; }
      public float Velocity { get; set; }
   }
}
